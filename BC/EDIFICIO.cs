namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using Ralsara.ExceptionManagement;

    /// <summary>
    /// Edificio de la empresa (tabla EDIFICIO): está en un país de los datos maestros (ID_PAIS) y tiene su zona horaria.
    /// </summary>
    [Serializable]
    public partial class EDIFICIO
    {
        #region Propiedades

        public int ID_EDIFICIO { get; set; }
        public string DESC_EDIFICIO { get; set; }
        public string DIRECCION { get; set; }
        public int ID_PAIS { get; set; }
        public int ID_TIME_ZONE { get; set; }
        public int? REPETICION_DIAS { get; set; }
        public int? REPETICION_VECES { get; set; }
        public bool BAJA { get; set; }

        private TIME_ZONE zonaHoraria;

        /// <summary>
        /// Zona horaria del edificio: se carga al leerla.
        /// </summary>
        public TIME_ZONE TIME_ZONE
        {
            get
            {
                if (zonaHoraria == null || zonaHoraria.ID_TIME_ZONE != ID_TIME_ZONE)
                    zonaHoraria = TIME_ZONE.Lista().FirstOrDefault(z => z.ID_TIME_ZONE == ID_TIME_ZONE);
                return zonaHoraria;
            }
        }

        #endregion

        #region Constructores

        public EDIFICIO()
        {
        }

        public EDIFICIO(int id)
        {
            AccesoDatos.Cargar(this, "SELECT * FROM EDIFICIO WHERE ID_EDIFICIO = @p0", id);
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Listado de la búsqueda de edificios (Codigo, Descripcion, Direccion, IdPais, ZonaHoraria), con los filtros indicados
        /// (null: todos) y ordenado por la columna y el sentido indicados ("Descripcion", "Direccion desc", ...). Es una lista
        /// (ICollection) para que la rejilla pueda paginarla.
        /// </summary>
        public static List<object> Listar(string nombre, bool baja, int? idPais, int? idZonaHoraria, string ordenadoPor)
        {
            List<TIME_ZONE> zonas = TIME_ZONE.Lista();
            return (from e in ListarEdificios(nombre, baja, idPais, idZonaHoraria)
                    join z in zonas on e.ID_TIME_ZONE equals z.ID_TIME_ZONE into zonasEdificio
                    from z in zonasEdificio.DefaultIfEmpty()
                    select new
                    {
                        Codigo = e.ID_EDIFICIO,
                        Descripcion = e.DESC_EDIFICIO,
                        Direccion = e.DIRECCION,
                        IdPais = e.ID_PAIS,
                        ZonaHoraria = z == null ? string.Empty : z.DESC_TIME_ZONE
                    }).AsQueryable().OrderBy(ordenadoPor).Cast<object>().ToList();
        }

        /// <summary>
        /// Edificios cuyo nombre contiene el indicado, de baja o no, del país y la zona horaria indicados (null: todas), por nombre.
        /// </summary>
        public static List<EDIFICIO> ListarEdificios(string nombre, bool baja, int? idPais, int? idZonaHoraria = null)
        {
            return AccesoDatos.Listar<EDIFICIO>("SELECT * FROM EDIFICIO WHERE BAJA = @p0 AND DESC_EDIFICIO LIKE '%' || @p1 || '%'"
                + " AND (@p2 IS NULL OR ID_PAIS = @p2) AND (@p3 IS NULL OR ID_TIME_ZONE = @p3) ORDER BY DESC_EDIFICIO",
                baja, (nombre ?? string.Empty).Trim(), idPais, idZonaHoraria);
        }

        /// <summary>
        /// Valida el edificio y lo inserta (ID_EDIFICIO 0) o lo actualiza. Los errores de validación se lanzan como BusinessException.
        /// </summary>
        public void Guardar()
        {
            List<string> errores = new List<string>();
            if (string.IsNullOrEmpty(DESC_EDIFICIO) || DESC_EDIFICIO.Trim() == string.Empty)
                errores.Add("El nombre del edificio es obligatorio.");
            if (ID_PAIS <= 0)
                errores.Add("Debe seleccionar el país del edificio.");
            if (ID_TIME_ZONE <= 0)
                errores.Add("Debe seleccionar la zona horaria del edificio.");
            if (errores.Count > 0)
                throw new BusinessException(string.Join("<br/>", errores));

            if (ID_EDIFICIO == 0)
                ID_EDIFICIO = AccesoDatos.Insertar("INSERT INTO EDIFICIO (DESC_EDIFICIO, DIRECCION, ID_PAIS, ID_TIME_ZONE, REPETICION_DIAS, REPETICION_VECES, BAJA)"
                    + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", DESC_EDIFICIO.Trim(), DIRECCION, ID_PAIS, ID_TIME_ZONE, REPETICION_DIAS, REPETICION_VECES, BAJA);
            else
                AccesoDatos.Ejecutar("UPDATE EDIFICIO SET DESC_EDIFICIO = @p0, DIRECCION = @p1, ID_PAIS = @p2, ID_TIME_ZONE = @p3, REPETICION_DIAS = @p4,"
                    + " REPETICION_VECES = @p5, BAJA = @p6 WHERE ID_EDIFICIO = @p7", DESC_EDIFICIO.Trim(), DIRECCION, ID_PAIS, ID_TIME_ZONE, REPETICION_DIAS,
                    REPETICION_VECES, BAJA, ID_EDIFICIO);
        }

        /// <summary>
        /// Da de baja el edificio (las salas que tenga se conservan).
        /// </summary>
        public void Borrar()
        {
            AccesoDatos.Ejecutar("UPDATE EDIFICIO SET BAJA = 1 WHERE ID_EDIFICIO = @p0", ID_EDIFICIO);
            BAJA = true;
        }

        /// <summary>
        /// Indica si hay salas (no dadas de baja) en el edificio.
        /// </summary>
        public bool ExisteRelaciones()
        {
            return Convert.ToInt32(AccesoDatos.Escalar("SELECT COUNT(*) FROM SALA WHERE ID_EDIFICIO = @p0 AND BAJA = 0", ID_EDIFICIO)) > 0;
        }

        #endregion
    }
}
