namespace RALVAVEX.GRSalas.BC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Resultado de una búsqueda que las páginas reciben como IQueryable (lo cuentan con Count() y lo guardan en sesión) y que
    /// la rejilla pagina, para lo que necesita una ICollection: una lista que también es consultable. Las consultas van sobre
    /// una vista de solo lectura de la lista, que no es IQueryable (sobre la propia lista, Queryable se llamaría a sí mismo).
    /// </summary>
    [Serializable]
    public class ListaConsulta<T> : List<T>, IQueryable<T>
    {
        public ListaConsulta(IEnumerable<T> elementos) : base(elementos)
        {
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return ((IQueryable<T>)new EnumerableQuery<T>(AsReadOnly())).Expression; }
        }

        public IQueryProvider Provider
        {
            get { return ((IQueryable<T>)new EnumerableQuery<T>(AsReadOnly())).Provider; }
        }
    }

    public static class ListaConsulta
    {
        /// <summary>
        /// Lista consultable de los elementos indicados (permite crearla con tipos anónimos).
        /// </summary>
        public static ListaConsulta<T> Crear<T>(IEnumerable<T> elementos)
        {
            return new ListaConsulta<T>(elementos);
        }
    }
}
