/*
 * A toolbar that turns button clicks into page events. Boton_Click reads the clicked control's
 * CommandName and raises the public event with the same name. Just before rendering, OnPreRender
 * shows each button's list item only when some handler has subscribed to its event. For Guardar
 * and Eliminar, the item also needs its switch on; the switches are kept in ViewState so they
 * survive postbacks.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

/// <summary>
/// Barra de herramientas de las páginas: título y botones (imagen y enlace) que lanzan los eventos
/// BuscarClick, NuevoClick, GuardarClick, ReservarClick, EliminarClick, ExcelClick y SalirClick.
/// Un botón solo se muestra si la página atiende su evento y su interruptor (Guardar, Eliminar, ...) está activo.
/// </summary>
public class Includes_Toolbar : UserControl
{
    #region Declaraciones
    protected Literal litTitulo;
    protected HtmlGenericControl liBuscar, liNuevo, liGuardar, liReservar, liEliminar, liExcel, liSalir;
    public ImageButton BotonBuscar, BotonNuevo, BotonGuardar, BotonReservar, BotonEliminar, BotonExcel, BotonSalir;
    public LinkButton LinkBuscar, LinkNuevo, LinkGuardar, LinkReservar, LinkEliminar, LinkExcel, LinkSalir;

    public event EventHandler BuscarClick, NuevoClick, GuardarClick, ReservarClick, EliminarClick, ExcelClick, SalirClick;
    #endregion

    #region Propiedades
    public string Titulo
    {
        get { return litTitulo.Text; }
        set { litTitulo.Text = value; }
    }

    public bool Guardar
    {
        // An unset switch counts as true, so the Guardar button appears by default until a page
        // sets the switch to false.
        get { return ViewState["Guardar"] == null || (bool)ViewState["Guardar"]; }
        set { ViewState["Guardar"] = value; }
    }

    public bool Eliminar
    {
        get { return ViewState["Eliminar"] == null || (bool)ViewState["Eliminar"]; }
        set { ViewState["Eliminar"] = value; }
    }
    #endregion

    #region Eventos
    protected void Boton_Click(object sender, EventArgs e)
    {
        EventHandler evento = null;
        // The cast works for both ImageButton and LinkButton because each implements
        // IButtonControl. An unmatched CommandName leaves evento null, so no event is raised.
        switch (((IButtonControl)sender).CommandName)
        {
            case "Buscar": evento = BuscarClick; break;
            case "Nuevo": evento = NuevoClick; break;
            case "Guardar": evento = GuardarClick; break;
            case "Reservar": evento = ReservarClick; break;
            case "Eliminar": evento = EliminarClick; break;
            case "Excel": evento = ExcelClick; break;
            case "Salir": evento = SalirClick; break;
        }
        if (evento != null)
            evento(sender, e);
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        // This runs at PreRender, after the page has subscribed to events and set the switches, so
        // it sees their final state.
        liBuscar.Visible = BuscarClick != null;
        liNuevo.Visible = NuevoClick != null;
        liGuardar.Visible = GuardarClick != null && Guardar;
        liReservar.Visible = ReservarClick != null;
        liEliminar.Visible = EliminarClick != null && Eliminar;
        liExcel.Visible = ExcelClick != null;
        liSalir.Visible = SalirClick != null;
    }
    #endregion
}
