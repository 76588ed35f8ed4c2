// Stand-in for System.Web.Entity's EntityDataSource, which Mono lacks: it selects the rows of the
// entity set's table as "it", filtered by Where (Entity SQL) with WhereParameters, through the
// connection string and provider that the markup gives it.
namespace System.Web.UI.WebControls
{
    public class EntityDataSource : SqlDataSource
    {
        private string entitySetName = "";
        private string where = "";

        public string EntitySetName
        {
            get { return entitySetName; }
            set { entitySetName = value; Compose(); }
        }
        public string Where
        {
            get { return where; }
            // Where runs as plain SQL here, not Entity SQL.
            set { where = value; Compose(); }
        }
        public ParameterCollection WhereParameters
        {
            get { return SelectParameters; }
        }

        private void Compose()
        {
            SelectCommand = "select * from " + entitySetName + " it" + (where.Length > 0 ? " where " + where : "");
        }
    }
}
