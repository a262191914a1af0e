using System;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Control numérico de Ralsara: una caja de texto que solo admite dígitos; vacía es null. Numero es double? como el de Ralsara
/// (Sala.aspx le asigna la capacidad de Office 365 con double.Parse).
/// </summary>
public class Includes_Controles_RalsaraNumerico : UserControl
{
    public TextBox txtNumero;

    #region Propiedades
    public double? Numero
    {
        get
        {
            double valor;
            if (double.TryParse(txtNumero.Text.Trim(), out valor))
                return valor;
            return null;
        }
        set { txtNumero.Text = value.HasValue ? value.Value.ToString() : string.Empty; }
    }
    #endregion
}
