namespace RALVAVEX_GRSalas.UI
{
    using System;

    /// <summary>
    /// Fila de la exportación a Excel del registro de aprobaciones (ExportarLogOperacionesSalas.aspx): la operación (quién, cuándo,
    /// aprobada o denegada) y la reserva con su sala, edificio, país y zona horaria, todo como texto. Las propiedades son las
    /// columnas del fichero: las de la operación y después las de la reserva (ReservaExcel).
    /// </summary>
    [Serializable]
    public class LogOperacionesSalaExcel : RALVAVEX_GRSalas.UI.Helpers.ReservaExcel
    {
        public string UsuarioOperacion { get; set; }
        public string FechaOperacion { get; set; }
        public string Operacion { get; set; }
    }
}
