namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using Ralsara.ExceptionManagement;

    /// <summary>
    /// Tipo de recurso de las salas (tabla TIPO_RECURSO), con su descripción en cada idioma.
    /// </summary>
    [Serializable]
    public partial class TIPO_RECURSO
    {
        #region Propiedades

        public int ID_TIPO_RECURSO { get; set; }

        /// <summary>
        /// Descripción principal (la del primer idioma).
        /// </summary>
        public string DESC_TIPO_RECURSO { get; set; }
        public bool BAJA { get; set; }

        /// <summary>
        /// Descripciones del tipo de recurso, una por idioma.
        /// </summary>
        public List<TIPO_RECURSO_IDIOMA> TIPO_RECURSO_IDIOMA { get; set; }

        #endregion

        #region Constructores

        public TIPO_RECURSO()
        {
            TIPO_RECURSO_IDIOMA = new List<TIPO_RECURSO_IDIOMA>();
        }

        /// <summary>
        /// Carga el tipo de recurso con sus descripciones, cada una con su idioma.
        /// </summary>
        public TIPO_RECURSO(int id) : this()
        {
            AccesoDatos.Cargar(this, "SELECT * FROM TIPO_RECURSO WHERE ID_TIPO_RECURSO = @p0", id);
            List<IDIOMA> idiomas = IDIOMA.ListaByID();
            foreach (TIPO_RECURSO_IDIOMA descripcion in AccesoDatos.Listar<TIPO_RECURSO_IDIOMA>(
                "SELECT * FROM TIPO_RECURSO_IDIOMA WHERE ID_TIPO_RECURSO = @p0 ORDER BY ID_IDIOMA", id))
            {
                descripcion.IDIOMA = idiomas.FirstOrDefault(i => i.ID_IDIOMA == descripcion.ID_IDIOMA);
                TIPO_RECURSO_IDIOMA.Add(descripcion);
            }
        }

        #endregion

        #region Consultas

        private const string SQL_LISTADO =
            "SELECT T.ID_TIPO_RECURSO AS Codigo, COALESCE(I.DESC_TIPO_RECURSO, T.DESC_TIPO_RECURSO) AS Descripcion " +
            "FROM TIPO_RECURSO T LEFT JOIN TIPO_RECURSO_IDIOMA I ON I.ID_TIPO_RECURSO = T.ID_TIPO_RECURSO AND I.ID_IDIOMA = @p0 ";

        /// <summary>
        /// Tipos de recurso cuya descripción en el idioma indicado contiene el texto, dados de baja o no, en el orden indicado
        /// ("Descripcion", "Codigo desc", ...).
        /// </summary>
        public static List<TipoRecursoDTO> Listar(string descripcion, bool baja, int idIdioma, string ordenadoPor)
        {
            return AccesoDatos.Listar<TipoRecursoDTO>(SQL_LISTADO +
                "WHERE T.BAJA = @p1 AND COALESCE(I.DESC_TIPO_RECURSO, T.DESC_TIPO_RECURSO) LIKE '%' || @p2 || '%'",
                idIdioma, baja, descripcion ?? string.Empty).AsQueryable().OrderBy(ordenadoPor).ToList();
        }

        /// <summary>
        /// Tipos de recurso que no están de baja, con su descripción en el idioma indicado (la principal si no la tiene).
        /// </summary>
        public static List<TipoRecursoDTO> Listar_LeftJoin(int idIdioma)
        {
            return AccesoDatos.Listar<TipoRecursoDTO>(SQL_LISTADO + "WHERE T.BAJA = 0 ORDER BY Descripcion", idIdioma);
        }

        /// <summary>
        /// Tipos de recurso de la sala indicada que no están de baja, con su descripción en el idioma indicado.
        /// </summary>
        public static List<TipoRecursoDTO> Listar_LeftJoin(int idIdioma, int idSala)
        {
            return AccesoDatos.Listar<TipoRecursoDTO>(SQL_LISTADO +
                "JOIN SALA_TIPO_RECURSO S ON S.ID_TIPO_RECURSO = T.ID_TIPO_RECURSO WHERE T.BAJA = 0 AND S.ID_SALA = @p1 ORDER BY Descripcion",
                idIdioma, idSala);
        }

        /// <summary>
        /// Indica si alguna sala o reserva usa el tipo de recurso.
        /// </summary>
        public bool ExisteRelacion()
        {
            return Convert.ToInt32(AccesoDatos.Escalar(
                "SELECT (SELECT COUNT(*) FROM SALA_TIPO_RECURSO WHERE ID_TIPO_RECURSO = @p0) + " +
                "(SELECT COUNT(*) FROM RESERVA_TIPO_RECURSO WHERE ID_TIPO_RECURSO = @p0)", ID_TIPO_RECURSO)) > 0;
        }

        #endregion

        #region Grabación

        /// <summary>
        /// Graba el tipo de recurso y sus descripciones; cada idioma necesita la suya.
        /// </summary>
        public void Guardar()
        {
            if (IDIOMA.ListaByID().Any(i => !TIPO_RECURSO_IDIOMA.Any(d => d.ID_IDIOMA == i.ID_IDIOMA && !string.IsNullOrWhiteSpace(d.DESC_TIPO_RECURSO))))
                throw new BusinessException("Debe indicar la descripción del tipo de recurso en todos los idiomas.");

            if (ID_TIPO_RECURSO == 0)
                ID_TIPO_RECURSO = AccesoDatos.Insertar("INSERT INTO TIPO_RECURSO (DESC_TIPO_RECURSO, BAJA) VALUES (@p0, @p1)", DESC_TIPO_RECURSO, BAJA);
            else
                AccesoDatos.Ejecutar("UPDATE TIPO_RECURSO SET DESC_TIPO_RECURSO = @p0, BAJA = @p1 WHERE ID_TIPO_RECURSO = @p2", DESC_TIPO_RECURSO, BAJA, ID_TIPO_RECURSO);

            AccesoDatos.Ejecutar("DELETE FROM TIPO_RECURSO_IDIOMA WHERE ID_TIPO_RECURSO = @p0", ID_TIPO_RECURSO);
            foreach (TIPO_RECURSO_IDIOMA descripcion in TIPO_RECURSO_IDIOMA)
            {
                descripcion.ID_TIPO_RECURSO = ID_TIPO_RECURSO;
                AccesoDatos.Ejecutar("INSERT INTO TIPO_RECURSO_IDIOMA (ID_TIPO_RECURSO, ID_IDIOMA, DESC_TIPO_RECURSO) VALUES (@p0, @p1, @p2)",
                    ID_TIPO_RECURSO, descripcion.ID_IDIOMA, descripcion.DESC_TIPO_RECURSO);
            }
        }

        /// <summary>
        /// Elimina el tipo de recurso; si alguna sala o reserva lo usa, lo da de baja.
        /// </summary>
        public void Borrar()
        {
            if (ExisteRelacion())
            {
                AccesoDatos.Ejecutar("UPDATE TIPO_RECURSO SET BAJA = 1 WHERE ID_TIPO_RECURSO = @p0", ID_TIPO_RECURSO);
                BAJA = true;
                return;
            }
            AccesoDatos.Ejecutar("DELETE FROM TIPO_RECURSO_IDIOMA WHERE ID_TIPO_RECURSO = @p0", ID_TIPO_RECURSO);
            AccesoDatos.Ejecutar("DELETE FROM TIPO_RECURSO WHERE ID_TIPO_RECURSO = @p0", ID_TIPO_RECURSO);
        }

        #endregion
    }

    /// <summary>
    /// Fila de los listados de tipos de recurso: su código y su descripción en el idioma pedido.
    /// </summary>
    [Serializable]
    public class TipoRecursoDTO
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
