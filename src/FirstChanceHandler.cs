using System;

namespace MS.ErrorReporting
{
    /// <summary>
    /// Runs a block and hands an exception it throws to the filter while the exception is still in
    /// flight: the filter runs before any unwinding, and a Propagate answer lets the same
    /// exception go on to the caller untouched.
    /// </summary>
    internal static class FirstChanceHandler
    {
        internal static void ExceptionFilter(CodeBlock codeBlock, Filter filter)
        {
            try
            {
                codeBlock();
            }
            catch (Exception ex) when (filter(ex) == ExceptionResult.Swallow)
            {
            }
        }

        internal static T ExceptionFilterForExpression<T>(ExpressionBlock<T> expression, T exceptionReturn, Filter filter)
        {
            try
            {
                return expression();
            }
            catch (Exception ex) when (filter(ex) == ExceptionResult.Swallow)
            {
                return exceptionReturn;
            }
        }
    }
}
