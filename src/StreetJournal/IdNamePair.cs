/*
 * Pairs an integer id with a string name, both fixed at construction and exposed only through
 * read-only properties.
 */
namespace StreetJournal
{
    public class IdNamePair
    {
        private int _id;
        private string _name;

        public IdNamePair(int newid, string newname)
        {
            _id = newid;
            _name = newname;
        }

        public int id
        {
            get { return _id; }
        }

        public string name
        {
            get { return _name; }
        }
    }
}
