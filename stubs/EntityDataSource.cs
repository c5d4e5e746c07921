// Stand-in for System.Web.Entity's EntityDataSource, which Mono lacks: its Entity SQL runs as SQL on EntitySetName.
namespace System.Web.UI.WebControls
{
    public class EntityDataSource : SqlDataSource
    {
        String entitySetName, select = "*", where = "";

        public EntityDataSource() { CancelSelectOnNullParameter = false; }

        public String EntitySetName { get { return entitySetName; } set { entitySetName = value; SetSelectCommand(); } }
        public new String Select { get { return select; } set { select = value; SetSelectCommand(); } }
        public String Where { get { return where; } set { where = value; SetSelectCommand(); } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ParameterCollection WhereParameters { get { return SelectParameters; } }

        void SetSelectCommand()
        {
            SelectCommand = ("SELECT " + select + " FROM " + entitySetName + (where.Length > 0 ? " WHERE " + where : "")).Replace("it.", "");
        }
    }
}
