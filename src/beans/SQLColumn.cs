/*
 * Holds the values of one column as four plain properties, Id, Name, Xtype and Colid, with no
 * checks on get or set.
 */
namespace CodeBuilder.beans
{
    public class SQLColumn
    {
        private int id;
        private string name;
        private int xtype;
        private int colid;


        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Xtype
        {
            get { return xtype; }
            set { xtype = value; }
        }

        public int Colid
        {
            get { return colid; }
            set { colid = value; }
        }
    }
}
