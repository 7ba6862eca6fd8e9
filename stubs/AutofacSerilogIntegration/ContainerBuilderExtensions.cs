// Stand-in for the AutofacSerilogIntegration package (not served by NuGet): each component that
// takes a Serilog ILogger gets one for its own type.
using System.Linq;
using Autofac;
using Autofac.Core;
using Serilog;

namespace AutofacSerilogIntegration
{
    public static class ContainerBuilderExtensions
    {
        public static void RegisterLogger(this ContainerBuilder builder)
        {
            builder.RegisterModule<ContextualLoggerModule>();
        }

        private class ContextualLoggerModule : Module
        {
            protected override void AttachToComponentRegistration(IComponentRegistry componentRegistry, IComponentRegistration registration)
            {
                var forType = registration.Activator.LimitType;
                var logger = new ResolvedParameter(
                    (parameter, context) => parameter.ParameterType == typeof(ILogger),
                    (parameter, context) => Log.ForContext(forType));
                registration.Preparing += (sender, e) => e.Parameters = e.Parameters.Append(logger);
            }
        }
    }
}
