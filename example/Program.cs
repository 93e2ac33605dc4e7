/*
 * Records browser traffic through a loopback proxy on the port given as the first argument until
 * Enter is pressed, then prints each recorded request and writes the whole recorded TestDefinition
 * to the console as XML. With a second argument, a connection string, it registers that connection
 * under the name "main", saves copies of the requests to a Request table and loads back only the
 * POST requests in recording order. RequestStore gives its GeneralDBActionTemplate base the
 * connection, command provider and persistor of one named entry. Save must run before the load in
 * Main, because the mapping of Request to the table is registered only inside Save.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Net;
using System.Xml.Serialization;
using DataHolder.Containers;
using DataHolder.Containers.Property;
using DataHolder.DataPersistence;
using DataHolder.DataPersistence.DBAProvider;
using DataHolder.DataPersistence.DBAProvider.MSQL;
using DataHolder.DataPersistence.DBAProvider.Properties;
using DataHolder.DataPersistence.Template;
using fwptt;
using fwptt.Data;

namespace Example
{
    /// <summary>
    /// Loads and saves through the connection named in a ConnectionManager.
    /// </summary>
    public class RequestStore : GeneralDBActionTemplate
    {
        /// <summary>
        /// The name must already be registered in p_Connections, as Main does with "main" before
        /// building a store; the connection and the command provider both come from that one entry,
        /// and each store gets its own new DatabasePersistor.
        /// </summary>
        public RequestStore(ConnectionManager p_Connections, string p_Name)
        {
            Connection = p_Connections.GetConnection(p_Name);
            l_CommandProvider = p_Connections[p_Name].CommandProvider;
            l_DBPersistor = new DatabasePersistor();
        }
    }

    /// <summary>
    /// Records the requests sent through a proxy on 127.0.0.1 and the given port until Enter is
    /// pressed, prints them and, given a connection string, saves them to SQL Server and prints
    /// the POST requests loaded back.
    /// Usage: Example PROXY-PORT [CONNECTION-STRING]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Runs before any Request or other GenericData object is created, recorded or loaded.
            GenericData.InitCache(new PropertyCollectionCache());
            IExplorerRecorder recorder = new IExplorerRecorder();
            recorder.ProxyIP = IPAddress.Loopback;
            // The proxy port is required: with no arguments this throws IndexOutOfRangeException,
            // and a non-numeric one throws FormatException, both before recording starts.
            recorder.ProxyPort = int.Parse(args[0]);
            recorder.StartRecording();
            Console.WriteLine("Recording through proxy 127.0.0.1:" + recorder.ProxyPort + ". Press Enter to stop.");
            // Blocks the main thread while the recorder keeps capturing; StopRecording runs only
            // after Enter.
            Console.ReadLine();
            recorder.StopRecording();

            GenericDataCollection<Request> requests = recorder.RequestsMade.Requests;
            Print(requests);
            new XmlSerializer(typeof(TestDefinition)).Serialize(Console.Out, recorder.RequestsMade);
            Console.WriteLine();

            if (args.Length > 1)
            {
                ConnectionManager connections = new ConnectionManager();
                // "main" is the key that Save and both RequestStore instances look up, so all of
                // them must use the same string.
                connections.AddConnection("main", args[1], new MSqlCommandProvider());
                Save(connections, requests);
                SelectCommandOption posts = new SelectCommandOption();
                posts.Sentence.Filters.Add(new ColumnFilterInfo("RequestType", FilterOperator.Equal, "POST"));
                // "Index" is the Request property that Save maps to the RequestIndex column, so
                // the POST requests come back in the order they were recorded.
                posts.OrderByInfo.Add(new OrderByInfo("Index", ListSortDirection.Ascending));
                Console.WriteLine("POST requests loaded back:");
                // Loading depends on the Request mapping that Save registered, so this must stay
                // after Save; the cast matches the collection type passed to LoadData.
                Print((GenericDataCollection<Request>)new RequestStore(connections, "main").LoadData(typeof(GenericDataCollection<Request>), posts));
            }
            recorder.Dispose();
        }

        static void Print(GenericDataCollection<Request> p_Requests)
        {
            for (int i = 0; i < p_Requests.Count; i++)
            {
                Request r = p_Requests[i];
                Console.WriteLine(r.Index + " " + r.RequestType + " " + r.URL + " port " + r.Port + " query [" + Params(r.QueryParams) + "] post [" + Params(r.PostParams) + "]");
            }
        }

        static string Params(GenericDataCollection<RequestParam> p_Params)
        {
            string l_Text = "";
            // A null collection gives an empty string; otherwise the pairs are joined with '&' and
            // nothing is encoded, so the parameters a=1 and b=2 print as a=1&b=2.
            for (int i = 0; p_Params != null && i < p_Params.Count; i++)
                l_Text += (i > 0 ? "&" : "") + p_Params[i].ParamName + "=" + p_Params[i].ParamValue;
            return l_Text;
        }

        /// <summary>
        /// Makes the Request table when it is missing, maps Request to it and inserts a copy of each
        /// recorded request.
        /// </summary>
        static void Save(ConnectionManager p_Connections, GenericDataCollection<Request> p_Requests)
        {
            // The table is made with plain ADO.NET before the persistence layer is used; its four
            // columns are the ones mapped below, so query and POST parameters are not written to
            // it.
            using (SqlConnection conn = new SqlConnection(p_Connections["main"].ConnectionString))
            using (SqlCommand create = new SqlCommand("create table Request (RequestIndex int, URL nvarchar(400), Port int, RequestType nvarchar(10))", conn))
            {
                conn.Open();
                // Any SqlException from the create, such as the one for a table that already
                // exists, is reported, and the run goes on to the inserts.
                try { create.ExecuteNonQuery(); }
                catch (SqlException) { Console.WriteLine("Request table already there."); }
            }

            PersistenceManager.InitPersistenceManager(1);
            PersistenceFieldCollection fields = new PersistenceFieldCollection();
            // Each field ties a Request property to a column of the Request table; only Index is
            // stored under a different column name, RequestIndex.
            fields.Add(new TablePersistenceField("Index", 0, "RequestIndex", null));
            fields.Add(new TablePersistenceField("URL", 0, "URL", null));
            fields.Add(new TablePersistenceField("Port", 0, "Port", null));
            fields.Add(new TablePersistenceField("RequestType", 0, "RequestType", null));
            PersistenceManager.AddProperty(new GenericDataPropertiesHolder(typeof(Request), new PersistenceProperty(new DBDataSource("Request"), fields)));

            GenericDataCollection<Request> copies = new GenericDataCollection<Request>();
            // Each recorded request is copied into a new collection through AddNew,
            // CopyValuesByPropName and EndEdit, and SaveData receives that new collection rather
            // than the recorder's own.
            for (int i = 0; i < p_Requests.Count; i++)
            {
                Request copy = (Request)copies.AddNew();
                copy.CopyValuesByPropName(p_Requests[i]);
                copy.EndEdit();
            }
            new RequestStore(p_Connections, "main").SaveData(copies);
            // The count printed is that of the copies, one for each recorded request.
            Console.WriteLine("Saved " + copies.Count + " requests.");
        }
    }
}
