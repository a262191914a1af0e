public partial class BuscarTipoRecurso
{
    protected global::Includes_Toolbar ToolbarBusqueda;
    protected global::Includes_Controles_RalsaraTexto txtDescripcion;
    protected global::System.Web.UI.WebControls.CheckBox chkBaja;
    protected global::System.Web.UI.WebControls.Label lblNumRegistros;
    protected global::System.Web.UI.WebControls.GridView grdBuscar;
}
