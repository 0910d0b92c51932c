/*
 * Holds an identifier with M and B values, all kept as strings, behind plain read/write
 * properties.
 */
namespace FeelConsumerTool
{
    class LineRoute
    {
        private string id;
        private string m;
        private string b;

        /// <summary>
        /// Arguments come in the order ID, M, B and are stored without parsing or checks.
        /// </summary>
        public LineRoute(string ID, string M, string B)
        {
            this.m = M;
            this.b = B;
            this.id = ID;
        }
        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        public string M
        {
            get { return m; }
            set { m = value; }
        }
        public string B
        {
            get { return b; }
            set { b = value; }
        }

    }
}
