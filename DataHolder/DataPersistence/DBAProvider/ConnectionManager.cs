/*
 * Keeps named connection settings, each a connection string paired with the CommandProvider that
 * creates connections for it. GetConnection looks a name up and has that provider build a new
 * connection from the stored string, so a name must be registered with AddConnection before it is
 * used.
 */
using System.Collections;
using System.Data;

namespace DataHolder.DataPersistence.DBAProvider
{
	/// <summary>
	/// Summary description for ConnectionManager.
	/// </summary>
	public class ConnectionManager
	{
		/// <summary>
		/// Maps each connection name to its ConnectionDefinition; Hashtable.Add throws on a
		/// duplicate name.
		/// </summary>
		private Hashtable _Connections	= new Hashtable(1) ;

		public ConnectionManager()
		{}

		public void AddConnection(string Name, string ConnectionString, CommandProvider p_CommandProvider)
		{		
			_Connections.Add(Name, new ConnectionDefinition(ConnectionString , p_CommandProvider)  );
		}

		/// <summary>
		/// Returns null for a name that was never added, because that is how a Hashtable lookup
		/// behaves.
		/// </summary>
		public ConnectionDefinition this [ string Name ]
		{
			get{ return (ConnectionDefinition) _Connections[Name]; }
		}

		public IDbConnection GetConnection(string Name)
		{
			// An unknown name gives a null lookup, so the call fails with NullReferenceException
			// instead of returning null.
			return ((ConnectionDefinition)_Connections[Name]).GetConnection();
		}
	}

    public class ConnectionDefinition
    {
        private string _ConnectionString;
        private CommandProvider _CommandProvider;

        public ConnectionDefinition(string p_conectionstring, CommandProvider p_Commandprovider)
        {
            _ConnectionString = p_conectionstring;
            _CommandProvider = p_Commandprovider;
        }

        public string ConnectionString
        {
            get { return _ConnectionString; }
        }

        public CommandProvider CommandProvider
        {
            get { return _CommandProvider; }
        }

        public IDbConnection GetConnection()
        {
            return _CommandProvider.GetConnection(_ConnectionString);
        }
    }
}
