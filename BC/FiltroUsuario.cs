namespace RALVAVEX.GRSalas.BC
{
    using System;

    /// <summary>
    /// Filtro de la búsqueda de usuarios que se guarda al abrir un usuario y se recupera al volver a la búsqueda.
    /// </summary>
    [Serializable]
    public class FiltroUsuario
    {
        public string NOMBRE { get; set; }
        public string APELLIDOS { get; set; }
        public string EMAIL { get; set; }
        public bool? ACTIVO { get; set; }
        public string OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public int PageIndex { get; set; }
    }
}
