public partial class BuscarEdificio
{
    protected global::Includes_Toolbar ToolbarBusqueda;
    protected global::Includes_Controles_RalsaraTexto txtNombre;
    protected global::System.Web.UI.WebControls.CheckBox chkBaja;
    protected global::System.Web.UI.WebControls.DropDownList cboPais;
    protected global::System.Web.UI.WebControls.DropDownList cboZonaHoraria;
    protected global::System.Web.UI.WebControls.Label lblNumRegistros;
    protected global::System.Web.UI.WebControls.GridView grdBuscar;
}
