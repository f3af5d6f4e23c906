// Stand-in for Realm's LINQ provider: a query over the stored objects is evaluated as Realm evaluates it, where a
// member of a null object, or a method called on a null property, matches nothing instead of throwing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Realms
{
    internal sealed class RealmQuery<T> : IOrderedQueryable<T>
    {
        private readonly IQueryable<T> inner;

        internal RealmQuery(IQueryable<T> inner) => this.inner = inner;

        public static IQueryable<T> Of(IEnumerable<T> source) => new RealmQuery<T>(source.AsQueryable());

        public Type ElementType => typeof(T);

        public Expression Expression => inner.Expression;

        public IQueryProvider Provider => new NullSafeProvider(inner.Provider);

        /// <summary>
        /// Runs the query as LINQ to Objects over the wrapped source, so any expression that C# can
        /// evaluate is accepted here, whereas Realm's own provider translates only a subset of LINQ
        /// and throws NotSupportedException for the rest.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => inner.Provider.CreateQuery<T>(NullSafe.Rewrite(inner.Expression)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class NullSafeProvider : IQueryProvider
    {
        private readonly IQueryProvider inner;

        public NullSafeProvider(IQueryProvider inner) => this.inner = inner;

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new RealmQuery<TElement>(inner.CreateQuery<TElement>(expression));

        public IQueryable CreateQuery(Expression expression)
        {
            Type element = expression.Type.GetInterfaces().Append(expression.Type)
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IQueryable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(RealmQuery<>).MakeGenericType(element),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { inner.CreateQuery(expression) }, null);
        }

        public TResult Execute<TResult>(Expression expression) => inner.Execute<TResult>(NullSafe.Rewrite(expression));

        public object Execute(Expression expression) => inner.Execute(NullSafe.Rewrite(expression));
    }

    /// <summary>
    /// Guards each member read and instance call whose object comes from a query's parameter (a.B.C, a.B.Equals(…)):
    /// when that object is null the result is the default value (false for a condition).
    /// </summary>
    internal sealed class NullSafe : ExpressionVisitor
    {
        public static Expression Rewrite(Expression expression) => new NullSafe().Visit(expression);

        private static bool FromParameter(Expression expression) => expression switch
        {
            ParameterExpression => true,
            MemberExpression member => member.Expression != null && FromParameter(member.Expression),
            MethodCallExpression call => call.Object != null ? FromParameter(call.Object) : call.Arguments.Any(FromParameter),
            UnaryExpression unary => FromParameter(unary.Operand),
            ConditionalExpression condition => FromParameter(condition.IfFalse),
            _ => false,
        };

        private static Expression Guard(Expression target, Expression guarded, Expression access) =>
            target is ParameterExpression || target.Type.IsValueType || !FromParameter(target)
                ? access
                : Expression.Condition(Expression.ReferenceEqual(guarded, Expression.Constant(null, guarded.Type)), Expression.Default(access.Type), access);

        protected override Expression VisitMember(MemberExpression node)
        {
            if (node.Expression == null)
                return base.VisitMember(node);
            Expression target = Visit(node.Expression);
            return Guard(node.Expression, target, node.Update(target));
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (node.Object == null)
                return base.VisitMethodCall(node);
            Expression target = Visit(node.Object);
            return Guard(node.Object, target, node.Update(target, Visit(node.Arguments)));
        }
    }
}
