namespace dalroTo.ControlTemplates
{

    public partial class TreeViewSettings
    {

        protected global::System.Web.UI.UpdateProgress UpdateProgress1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.Panel Page1;

        protected global::System.Web.UI.WebControls.Panel Page2;

        protected global::System.Web.UI.WebControls.Panel Page3;

        protected global::System.Web.UI.WebControls.Panel Page4;

        protected global::System.Web.UI.WebControls.Panel Page5;
    }
}
