using DataHolder.Containers;

namespace DataHolder.DataPersistence.DBAProvider
{
	/// <summary>
	/// This class is used to specify a mapping between 2 relationed containers 
	/// </summary>
	public class RelationPropertyMapping
	{
		/// <summary>
		/// Names of the linked fields in the master and detail containers; both are kept exactly as
		/// passed, including null.
		/// </summary>
		private string l_MasterProperty;
		private string l_DetailProperty;
		
		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="p_MasterProperty">Master container property</param>
		/// <param name="p_DetailProperty">Detail container property</param>
		public RelationPropertyMapping(string p_MasterProperty, string p_DetailProperty)
		{
			l_MasterProperty=p_MasterProperty;
			l_DetailProperty=p_DetailProperty;
		}
		
		/// <summary>
		/// Here we have the master property name
		/// </summary>
		public string MasterProperty
		{
			get
			{
				return l_MasterProperty;
			}
		}
		
		/// <summary>
		/// Here we have the detail property name
		/// </summary>
		public string DetailProperty
		{
			get
			{
				return l_DetailProperty;
			}
		}
	}
}
