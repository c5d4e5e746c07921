// Stand-in for System.Web.Entity's EntityDataSource, which Mono lacks: its Entity SQL runs as SQL on EntitySetName.
namespace System.Web.UI.WebControls
{
    public class EntityDataSource : SqlDataSource
    {
        String entitySetName, where = "";

        public EntityDataSource() { CancelSelectOnNullParameter = false; }

        public String EntitySetName { get { return entitySetName; } set { entitySetName = value; SetSelectCommand(); } }
        public String Where { get { return where; } set { where = value; SetSelectCommand(); } }

        public ParameterCollection WhereParameters { get { return SelectParameters; } }

        void SetSelectCommand()
        {
            // Every "it." is removed, even inside literals.
            SelectCommand = ("SELECT * FROM " + entitySetName + (where.Length > 0 ? " WHERE " + where : "")).Replace("it.", "");
        }
    }
}
