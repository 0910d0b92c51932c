/*
 * Holds an identifier and two coordinates, all kept as strings, behind plain read/write
 * properties.
 */
namespace FeelConsumerTool
{
    class LinePoint
    {
        private string id;
        private string x;
        private string y;

        /// <summary>
        /// Arguments come in the order ID, X, Y and are stored without parsing or checks.
        /// </summary>
        public LinePoint(string ID, string X,string Y)
        {
            this.x = X;
            this.y = Y;
            this.id = ID;
        }
        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        public string X
        {
            get { return x; }
            set { x = value; }
        }

        public string Y
        {
            get { return y; }
            set { y = value; }
        }

    }
}
