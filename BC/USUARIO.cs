namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using Ralsara.ExceptionManagement;
    using RALVAVEX.GRSalas.BC.WSRalvavexBuscador;

    /// <summary>
    /// Usuario del sitio (tabla USUARIO).
    /// </summary>
    [Serializable]
    public partial class USUARIO
    {
        #region Propiedades

        public int ID_USUARIO { get; set; }
        public string NOMBRE { get; set; }
        public string APELLIDO1 { get; set; }
        public string APELLIDO2 { get; set; }
        public string EMAIL { get; set; }
        public bool ACTIVO { get; set; }
        public string OBSERVACIONES { get; set; }

        #endregion

        #region Constructores

        public USUARIO()
        {
        }

        public USUARIO(int id)
        {
            AccesoDatos.Cargar(this, "SELECT * FROM USUARIO WHERE ID_USUARIO = @p0", id);
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Usuario activo con el correo indicado, o null si no existe o está dado de baja.
        /// </summary>
        public static USUARIO ObtenerActivoPorEmail(string email)
        {
            USUARIO usuario = new USUARIO();
            if (!AccesoDatos.Cargar(usuario, "SELECT * FROM USUARIO WHERE lower(EMAIL) = lower(@p0) AND ACTIVO = 1", (email ?? string.Empty).Trim()))
                return null;
            return usuario;
        }

        /// <summary>
        /// Usuarios cuyo nombre, apellidos y correo contienen los textos indicados y cuyo estado es el indicado,
        /// ordenados por la columna y el sentido dados ("Descripcion asc"), en una lista que la rejilla puede paginar.
        /// </summary>
        public static IQueryable Listar(string nombre, string apellidos, string email, bool activo, string ordenadoPor)
        {
            return ListaConsulta.Crear(AccesoDatos.Listar<USUARIO>("SELECT * FROM USUARIO WHERE ACTIVO = @p0", activo)
                .Where(u => Contiene(u.NOMBRE, nombre) && Contiene(u.APELLIDO1 + " " + u.APELLIDO2, apellidos) && Contiene(u.EMAIL, email))
                .Select(u => new { u.ID_USUARIO, Descripcion = (u.NOMBRE + " " + u.APELLIDO1 + " " + u.APELLIDO2).Trim(), u.EMAIL, u.ACTIVO })
                .AsQueryable()
                .OrderBy(ordenadoPor));
        }

        /// <summary>
        /// Usuarios activos del sitio como personas del directorio, para el buscador de usuarios cuando el directorio no conoce al usuario conectado.
        /// </summary>
        public static WsPersona[] ListarParaBusquedas()
        {
            return AccesoDatos.Listar<WsPersona>("SELECT ID_USUARIO AS ID_PERSONA, NOMBRE, APELLIDO1, APELLIDO2, EMAIL FROM USUARIO WHERE ACTIVO = 1 ORDER BY NOMBRE").ToArray();
        }

        /// <summary>
        /// Valida el usuario y lo da de alta o lo modifica.
        /// </summary>
        public void Guardar()
        {
            List<string> errores = new List<string>();
            if (string.IsNullOrWhiteSpace(NOMBRE))
                errores.Add("Debe indicar el nombre.");
            if (string.IsNullOrWhiteSpace(EMAIL))
                errores.Add("Debe indicar el correo electrónico.");
            else if (AccesoDatos.Escalar("SELECT ID_USUARIO FROM USUARIO WHERE lower(EMAIL) = lower(@p0) AND ID_USUARIO <> @p1", EMAIL.Trim(), ID_USUARIO) != null)
                errores.Add("Ya existe un usuario con el correo electrónico indicado.");
            if (errores.Count > 0)
                throw new BusinessException(string.Join("<br/>", errores.ToArray()));

            EMAIL = EMAIL.Trim();
            if (ID_USUARIO == 0)
                ID_USUARIO = AccesoDatos.Insertar("INSERT INTO USUARIO (NOMBRE, APELLIDO1, APELLIDO2, EMAIL, ACTIVO, OBSERVACIONES) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    NOMBRE, APELLIDO1, APELLIDO2, EMAIL, ACTIVO, OBSERVACIONES);
            else
                AccesoDatos.Ejecutar("UPDATE USUARIO SET NOMBRE = @p0, APELLIDO1 = @p1, APELLIDO2 = @p2, EMAIL = @p3, ACTIVO = @p4, OBSERVACIONES = @p5 WHERE ID_USUARIO = @p6",
                    NOMBRE, APELLIDO1, APELLIDO2, EMAIL, ACTIVO, OBSERVACIONES, ID_USUARIO);
        }

        public void Borrar()
        {
            AccesoDatos.Ejecutar("DELETE FROM USUARIO WHERE ID_USUARIO = @p0", ID_USUARIO);
        }

        private static bool Contiene(string valor, string filtro)
        {
            return string.IsNullOrWhiteSpace(filtro) || (valor ?? string.Empty).IndexOf(filtro.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        #endregion
    }
}
