namespace RALVAVEX.GRSalas.UI
{
    using System.Web.UI.WebControls;

    /// <summary>
    /// Extensiones de las listas desplegables de las páginas.
    /// </summary>
    public static class DropDownListExtensiones
    {
        /// <summary>
        /// Indica si la lista tiene un elemento con el valor indicado (para seleccionarlo sin error).
        /// </summary>
        public static bool ContainsValue(this DropDownList lista, string valor)
        {
            return lista.Items.FindByValue(valor) != null;
        }
    }
}
