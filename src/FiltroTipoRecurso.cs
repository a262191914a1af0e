using System;

/// <summary>
/// Filtro de la búsqueda de tipos de recurso, que se guarda al abrir un registro y se recupera al volver.
/// </summary>
[Serializable]
public class FiltroTipoRecurso
{
    #region Propiedades
    public string DESCRIPCION { get; set; }

    /// <summary>
    /// Estado de la casilla "Baja" del filtro.
    /// </summary>
    public bool? ACTIVO { get; set; }
    public string OrderColumn { get; set; }
    public string OrderDirection { get; set; }
    public int PageIndex { get; set; }
    #endregion
}
