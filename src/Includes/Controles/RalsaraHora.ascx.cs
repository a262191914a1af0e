using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Control de hora de Ralsara: una caja de texto con la hora en formato FormatoHora (hh:mm); vacía es null.
/// </summary>
public class Includes_Controles_RalsaraHora : UserControl
{
    public TextBox TextBoxResultado;

    #region Propiedades
    public string FormatoHora
    {
        get { return "HH:mm"; }
    }

    public TimeSpan? Hora
    {
        get
        {
            TimeSpan valor;
            if (TimeSpan.TryParseExact(TextBoxResultado.Text.Trim(), new[] { @"h\:mm", @"hh\:mm", @"h\:mm\:ss", @"hh\:mm\:ss" }, CultureInfo.InvariantCulture, out valor))
                return valor;
            return null;
        }
        set { TextBoxResultado.Text = value.HasValue ? value.Value.ToString(@"hh\:mm") : string.Empty; }
    }
    #endregion
}
