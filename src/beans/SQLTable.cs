namespace CodeBuilder.beans
{
    /// <summary>
    /// This holds one user table's values from sysobjects with no validation.
    /// </summary>
    public class SQLTable
    {
        private int id;
        private string name;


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
    }
}
