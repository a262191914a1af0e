using System;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Control de texto de Ralsara: una caja de texto con las propiedades que usan las páginas.
/// </summary>
public class Includes_Controles_RalsaraTexto : UserControl
{
    public TextBox textBoxResultado;

    #region Propiedades
    public string Text
    {
        get { return textBoxResultado.Text; }
        set { textBoxResultado.Text = value; }
    }

    public bool Enabled
    {
        get { return textBoxResultado.Enabled; }
        set { textBoxResultado.Enabled = value; }
    }

    public string ToolTip
    {
        get { return textBoxResultado.ToolTip; }
        set { textBoxResultado.ToolTip = value; }
    }

    public CssStyleCollection Style
    {
        get { return textBoxResultado.Style; }
    }

    public TextBoxMode TextMode
    {
        get { return textBoxResultado.TextMode; }
        set { textBoxResultado.TextMode = value; }
    }

    #endregion
}
