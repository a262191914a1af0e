/*
 * Runs SQL against the database named by the "conex" connection string, opening and disposing a
 * new connection on every public call, so nothing is shared between calls. CrearComando binds
 * arguments by position as @p0, @p1 and so on, after ValorParametro turns them into values the
 * provider stores. Results come back as affected rows, a new row id, a scalar or a DataTable.
 * Listar and Cargar map rows onto objects by column name, and Convertir reverses the parameter
 * encoding on the way back.
 */
namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Acceso a la base de datos de GRSalas por ADO.NET: el proveedor y la cadena son los de la conexión "conex" de web.config.
    /// Los parámetros de las sentencias se escriben @p0, @p1, ... en el orden en que se pasan.
    /// </summary>
    public static class AccesoDatos
    {
        #region Conexión

        public static DbConnection AbrirConexion()
        {
            // If there is no "conex" entry, conex is null and the next line throws.
            ConnectionStringSettings conex = ConfigurationManager.ConnectionStrings["conex"];
            DbConnection conexion = DbProviderFactories.GetFactory(conex.ProviderName).CreateConnection();
            conexion.ConnectionString = conex.ConnectionString;
            conexion.Open();
            return conexion;
        }

        private static DbCommand CrearComando(DbConnection conexion, string sql, object[] parametros)
        {
            DbCommand comando = conexion.CreateCommand();
            comando.CommandText = sql;
            // Position decides the name: Ejecutar(sql, 5, "x") binds @p0 = 5 and @p1 = "x". A call
            // without extra arguments gets an empty params array, so no parameter is added.
            for (int i = 0; i < parametros.Length; i++)
            {
                DbParameter parametro = comando.CreateParameter();
                parametro.ParameterName = "@p" + i;
                parametro.Value = ValorParametro(parametros[i]);
                comando.Parameters.Add(parametro);
            }
            return comando;
        }

        /// <summary>
        /// Encodes values in a form that Convertir can read back. For example, a TimeSpan of 1 h 30
        /// min is written as "01:30:00", and true is written as 1.
        /// </summary>
        private static object ValorParametro(object valor)
        {
            if (valor == null)
                return DBNull.Value;
            // Dates go out as invariant "yyyy-MM-dd HH:mm:ss" text, which Convertir parses back
            // with the same culture.
            if (valor is DateTime)
                return ((DateTime)valor).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (valor is TimeSpan)
                return ((TimeSpan)valor).ToString(@"hh\:mm\:ss");
            if (valor is bool)
                return (bool)valor ? 1 : 0;
            if (valor is char)
                return valor.ToString();
            // A LINQ Binary goes out as its raw byte array.
            if (valor is System.Data.Linq.Binary)
                return ((System.Data.Linq.Binary)valor).ToArray();
            return valor;
        }

        #endregion

        #region Ejecución

        public static int Ejecutar(string sql, params object[] parametros)
        {
            using (DbConnection conexion = AbrirConexion())
            using (DbCommand comando = CrearComando(conexion, sql, parametros))
                return comando.ExecuteNonQuery();
        }

        /// <summary>
        /// Ejecuta un INSERT y devuelve el identificador que la base de datos ha dado a la fila.
        /// </summary>
        public static int Insertar(string sql, params object[] parametros)
        {
            using (DbConnection conexion = AbrirConexion())
            {
                using (DbCommand comando = CrearComando(conexion, sql, parametros))
                    comando.ExecuteNonQuery();
                // last_insert_rowid() reports the last insert on the current connection, so it
                // must run on the same connection as the INSERT.
                using (DbCommand comando = CrearComando(conexion, "SELECT last_insert_rowid()", new object[0]))
                    return Convert.ToInt32(comando.ExecuteScalar());
            }
        }

        public static object Escalar(string sql, params object[] parametros)
        {
            using (DbConnection conexion = AbrirConexion())
            using (DbCommand comando = CrearComando(conexion, sql, parametros))
            {
                object valor = comando.ExecuteScalar();
                // A NULL cell and an empty result both come back as null, so callers test for just
                // one value.
                return valor == DBNull.Value ? null : valor;
            }
        }

        public static DataTable Consultar(string sql, params object[] parametros)
        {
            using (DbConnection conexion = AbrirConexion())
            using (DbCommand comando = CrearComando(conexion, sql, parametros))
            using (DbDataReader lector = comando.ExecuteReader())
            {
                DataTable tabla = new DataTable();
                // Every column is typed object, so each cell keeps whatever CLR type the provider
                // returned, and Convertir adapts it later.
                for (int i = 0; i < lector.FieldCount; i++)
                    tabla.Columns.Add(lector.GetName(i), typeof(object));
                while (lector.Read())
                {
                    object[] valores = new object[lector.FieldCount];
                    for (int i = 0; i < lector.FieldCount; i++)
                        valores[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                    tabla.Rows.Add(valores);
                }
                return tabla;
            }
        }

        /// <summary>
        /// Devuelve las filas de la consulta como objetos de T, cargando cada columna en la propiedad del mismo nombre.
        /// </summary>
        public static List<T> Listar<T>(string sql, params object[] parametros) where T : new()
        {
            List<T> lista = new List<T>();
            foreach (DataRow fila in Consultar(sql, parametros).Rows)
            {
                // The new() constraint lets each row start from a default instance before its
                // columns are copied in.
                T obj = new T();
                Cargar(obj, fila);
                lista.Add(obj);
            }
            return lista;
        }

        /// <summary>
        /// Carga en el objeto la primera fila de la consulta; devuelve false si no hay ninguna.
        /// </summary>
        public static bool Cargar(object destino, string sql, params object[] parametros)
        {
            DataTable tabla = Consultar(sql, parametros);
            if (tabla.Rows.Count == 0)
                return false;
            // Only the first row is used; any further rows are ignored.
            Cargar(destino, tabla.Rows[0]);
            return true;
        }

        public static void Cargar(object destino, DataRow fila)
        {
            foreach (DataColumn columna in fila.Table.Columns)
            {
                // The property is matched to the column name ignoring case. A column with no
                // writable property is skipped, and a property with no column keeps its current
                // value.
                PropertyInfo propiedad = destino.GetType().GetProperty(columna.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (propiedad != null && propiedad.CanWrite)
                    propiedad.SetValue(destino, Convertir(fila[columna], propiedad.PropertyType), null);
            }
        }

        #endregion

        #region Conversión de tipos

        /// <summary>
        /// Turns a raw cell into the property's type. For example, SQLite's long 1 becomes true for
        /// a bool, and a long 5 becomes 5 through ChangeType for an int.
        /// </summary>
        public static object Convertir(object valor, Type tipo)
        {
            Type tipoBase = Nullable.GetUnderlyingType(tipo) ?? tipo;
            // When the cell is NULL, a non-nullable value type gets its default (int gets 0, bool
            // gets false), while Nullable and reference types get null.
            if (valor == null || valor == DBNull.Value)
                return tipo.IsValueType && Nullable.GetUnderlyingType(tipo) == null ? Activator.CreateInstance(tipo) : null;
            // A value that already has the target type is returned unchanged.
            if (tipoBase.IsInstanceOfType(valor))
                return valor;
            if (tipoBase == typeof(TimeSpan))
                return TimeSpan.Parse(valor.ToString(), CultureInfo.InvariantCulture);
            if (tipoBase == typeof(DateTime))
                return DateTime.Parse(valor.ToString(), CultureInfo.InvariantCulture);
            if (tipoBase == typeof(bool))
                return Convert.ToInt64(valor) != 0;
            // An empty string becomes a space, so a char property is never left without a value.
            if (tipoBase == typeof(char))
                return valor.ToString().Length > 0 ? valor.ToString()[0] : ' ';
            if (tipoBase == typeof(System.Data.Linq.Binary))
                return new System.Data.Linq.Binary((byte[])valor);
            return Convert.ChangeType(valor, tipoBase, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
