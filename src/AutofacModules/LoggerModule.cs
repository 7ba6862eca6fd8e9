/*
 * Makes Serilog's ILogger resolvable from Autofac through the AutofacSerilogIntegration extension.
 */
using Autofac;
using AutofacSerilogIntegration;

namespace OfficeAddin.AutofacModules
{
    public class LoggerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterLogger();
        }
    }
}
