namespace RALVAVEX.GRSalas.BC
{
    using System.Linq;

    /// <summary>
    /// Contexto de datos con el nombre del de LINQ to SQL que usan algunas páginas (new DataLinqDataContext(cadena), sus tablas
    /// como propiedades). LINQ to SQL solo habla con SQL Server: cada tabla se lee con AccesoDatos, que usa la conexión "conex".
    /// Solo las tablas que usan las páginas.
    /// </summary>
    public class DataLinqDataContext
    {
        #region Constructores

        /// <summary>
        /// La cadena de conexión es la de "conex", la misma que usa AccesoDatos.
        /// </summary>
        public DataLinqDataContext(string conexion)
        {
        }

        #endregion

        #region Tablas

        public IQueryable<EDIFICIO> EDIFICIO
        {
            get { return AccesoDatos.Listar<EDIFICIO>("SELECT * FROM EDIFICIO ORDER BY ID_EDIFICIO").AsQueryable(); }
        }

        public IQueryable<SALA> SALA
        {
            get { return AccesoDatos.Listar<SALA>("SELECT * FROM SALA ORDER BY ID_SALA").AsQueryable(); }
        }

        public IQueryable<TIME_ZONE> TIME_ZONE
        {
            get { return AccesoDatos.Listar<TIME_ZONE>("SELECT * FROM TIME_ZONE ORDER BY ID_TIME_ZONE").AsQueryable(); }
        }

        public IQueryable<RESERVA_REPETICION> RESERVA_REPETICION
        {
            get { return AccesoDatos.Listar<RESERVA_REPETICION>("SELECT * FROM RESERVA_REPETICION ORDER BY FECHA, HORA_INI").AsQueryable(); }
        }

        public IQueryable<LOG_OPERACIONES_SALAS> LOG_OPERACIONES_SALAS
        {
            get { return AccesoDatos.Listar<LOG_OPERACIONES_SALAS>("SELECT * FROM LOG_OPERACIONES_SALAS ORDER BY ID_LOG_OPERACIONES_SALAS").AsQueryable(); }
        }

        #endregion
    }
}
