/*
 * Wraps a LinqToDB connection exposing six mapped tables, and lets only one instance be open at a
 * time. Each constructor takes a static monitor lock that Close gives up, so another thread
 * constructing a QDB waits until then. The lock is reentrant, so one thread may nest instances but
 * must close each one. CreateTables uses a single connection to add any missing tables.
 */
using LinqToDB;

namespace DataModels
{
    public class QDB : LinqToDB.Data.DataConnection
    {
        public ITable<LoginHistory> LoginHistory { get { return this.GetTable<LoginHistory>(); } }
        public ITable<QFolder> QFolder { get { return this.GetTable<QFolder>(); } }
        public ITable<QNote> QNote { get { return this.GetTable<QNote>(); } }
        public ITable<QNoteAttachment> QNoteAttachment { get { return this.GetTable<QNoteAttachment>(); } }
        public ITable<QNoteDetail> QNoteDetail { get { return this.GetTable<QNoteDetail>(); } }
        public ITable<QTag> QTag { get { return this.GetTable<QTag>(); } }

        public QDB():base()
        {
            InitDataContext();
        }

        public QDB(string configuration) : base(configuration)
        {
            InitDataContext();
        }

        private void InitDataContext()
        {
            // Blocks while another thread holds an open QDB. locked turns true only once the lock
            // is held, and Close must run on this same thread for Monitor.Exit to succeed.
            System.Threading.Monitor.Enter(Locker, ref locked);
        }

        public override void Close()
        {
            // Locker is released after the base close, so the next connection cannot open until
            // this one is fully shut; a second Close (Dispose after Close) releases nothing.
            base.Close();
            if (locked)
            {
                locked = false;
                System.Threading.Monitor.Exit(Locker);
            }
        }

        static object Locker = new object();

        bool locked;

        /// <summary>
        /// Creates the mapped tables that the database does not have yet.
        /// </summary>
        public static void CreateTables()
        {
            using (var db = new QDB())
            {
                // CreateIfNotExists leaves existing tables and their rows untouched.
                db.CreateTable<LoginHistory>(tableOptions: TableOptions.CreateIfNotExists);
                db.CreateTable<QFolder>(tableOptions: TableOptions.CreateIfNotExists);
                db.CreateTable<QNote>(tableOptions: TableOptions.CreateIfNotExists);
                db.CreateTable<QNoteAttachment>(tableOptions: TableOptions.CreateIfNotExists);
                db.CreateTable<QNoteDetail>(tableOptions: TableOptions.CreateIfNotExists);
                db.CreateTable<QTag>(tableOptions: TableOptions.CreateIfNotExists);
            }
        }
    }
	
}
