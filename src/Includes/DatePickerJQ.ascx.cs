using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Selector de fecha: una caja de texto con la fecha en el formato corto de la cultura actual; vacía es null.
/// </summary>
public class Includes_DatePickerJQ : UserControl
{
    public TextBox TextBoxResultado;

    #region Propiedades
    public DateTime? Fecha
    {
        get
        {
            DateTime valor;
            if (DateTime.TryParse(TextBoxResultado.Text.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out valor))
                return valor.Date;
            return null;
        }
        set { TextBoxResultado.Text = value.HasValue ? value.Value.ToShortDateString() : string.Empty; }
    }
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        TextBoxResultado.Attributes["placeholder"] = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToLower();
    }
}
