/*
 * Turns a lambda such as x => x.GetData(a, b) into a CallRequest by running it against a recording
 * proxy. The proxy's Invoke stores the called method and its arguments instead of doing any work,
 * and GetRequest then reads that last invocation to fill in the method name, arguments, parameter
 * types and generic arguments.
 */
using DesktopClient.Ipc.Common.Services;
using System.Linq.Expressions;
using System.Reflection;

namespace DesktopClient.Ipc.Common.Helpers;

public static class CallerHelper
{
    public static CallRequest GetRequest<T>(Expression exp, T proxy, System.Type serviceInterfaceType)
    {
        if (exp is not LambdaExpression lambdaExp)
        {
            throw new ArgumentException("Only support lambda expression, ex: x => x.GetData(a, b)");
        }

        if (lambdaExp.Body is not MethodCallExpression methodCallExp)
        {
            throw new ArgumentException("Only support calling method, ex: x => x.GetData(a, b)");
        }

        // Compiling and invoking the lambda on the proxy evaluates the arguments and sets
        // LastInvocation. The proxy must be a Proxy, or the reads below throw.
        Delegate del = lambdaExp.Compile();
        del.DynamicInvoke(proxy);

        return new CallRequest()
        {
            IServiceType = serviceInterfaceType.FullName!,
            MethodName = ((object?)proxy as Proxy)!.LastInvocation.Method.Name,
            Parameters = ((object?)proxy as Proxy)!.LastInvocation.Arguments,
            ParameterTypes = ((object?)proxy as Proxy)!.LastInvocation.Method.GetParameters().Select(p => p.ParameterType).ToArray(),
            GenericArguments = ((object?)proxy as Proxy)!.LastInvocation.Method.GetGenericArguments()
        };
    }

    public class Proxy : DispatchProxy
    {
        public Invocation LastInvocation { get; protected set; }

        /// <summary>
        /// Only the latest call is kept, and each new call overwrites it, so GetRequest reads it
        /// straight after invoking.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            LastInvocation = new Invocation(targetMethod!, args!);
            return null!;
        }

        public class Invocation
        {
            public MethodInfo Method { get; }
            public object[] Arguments { get; }

            public Invocation(MethodInfo method, object[] args)
            {
                Method = method;
                Arguments = args;
            }
        }
    }

    public class Proxy<TResult> : Proxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            LastInvocation = new Invocation(targetMethod!, args!);
            // Returns default(TResult), so the proxied method gets a value of its own return type
            // instead of null.
            return default(TResult)!;
        }
    }
}
