public partial class BuscarSala
{
    protected global::Includes_Toolbar ToolbarBusqueda;
    protected global::Includes_Controles_RalsaraTexto txtSala;
    protected global::System.Web.UI.WebControls.DropDownList cboPais;
    protected global::System.Web.UI.WebControls.DropDownList cboEdificio;
    protected global::System.Web.UI.WebControls.DropDownList cboTipoSala;
    protected global::System.Web.UI.WebControls.DropDownList cboVideoAudio;
    protected global::System.Web.UI.WebControls.DropDownList cboTipoRecurso;
    protected global::System.Web.UI.WebControls.CheckBox chkBaja;
    protected global::System.Web.UI.WebControls.Label lblNumRegistros;
    protected global::System.Web.UI.WebControls.GridView grdBuscar;
}
