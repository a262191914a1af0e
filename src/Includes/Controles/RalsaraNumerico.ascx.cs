using System;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Control numérico de Ralsara: una caja de texto que solo admite enteros; vacía es null.
/// </summary>
public class Includes_Controles_RalsaraNumerico : UserControl
{
    public TextBox txtNumero;

    #region Propiedades
    public int? Numero
    {
        get
        {
            int valor;
            if (int.TryParse(txtNumero.Text.Trim(), out valor))
                return valor;
            return null;
        }
        set { txtNumero.Text = value.HasValue ? value.Value.ToString() : string.Empty; }
    }
    #endregion
}
