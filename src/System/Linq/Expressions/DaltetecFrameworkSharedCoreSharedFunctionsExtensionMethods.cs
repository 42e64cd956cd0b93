namespace System.Linq.Expressions
{
    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        /// <summary>
        /// The name of the member a lambda such as () =&gt; x.Name reads.
        /// </summary>
        public static string ExtractPropertyName<T>(this Expression<Func<T>> propertyExpression)
        {
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }
    }
}
