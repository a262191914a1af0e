public partial class _Default
{
    protected global::System.Web.UI.WebControls.HiddenField hdnTabSeleccionado;
    protected global::System.Web.UI.WebControls.Literal litInfoMisReservas;
    protected global::System.Web.UI.WebControls.Literal litNumMisReservas;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl liMisReservas;
    protected global::System.Web.UI.WebControls.Literal litInfoMisSalas;
    protected global::System.Web.UI.WebControls.Literal litNumMisSalas;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl liMisSalas;
    protected global::System.Web.UI.WebControls.Literal litInfoMisRecursos;
    protected global::System.Web.UI.WebControls.Literal litNumRecursos;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl liMisRecursos;
    protected global::System.Web.UI.WebControls.Label lblMensajeInformativo;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMesanjeSinDatos;
    protected global::System.Web.UI.WebControls.GridView grdMisReservas;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton btnNuevo_;
    protected global::System.Web.UI.WebControls.Button btnNuevo;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMisReservas;
    protected global::System.Web.UI.WebControls.GridView grdMisSalas;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton btnAprobarMisSalas;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton btnRechazarMisSalas;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMisSalas;
    protected global::System.Web.UI.WebControls.GridView grdMisRecursos;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton btnAprobarMisRecursos;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMisRecursos;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl paginaPrincipal;
    protected global::System.Web.UI.WebControls.Label lblAbrirReserva;
    protected global::System.Web.UI.WebControls.RadioButtonList rdbAbrirReserva;
    protected global::System.Web.UI.WebControls.Button btnAceptar;
    protected global::System.Web.UI.WebControls.Button btnCancelar;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divAbrirSerie;
}
