/*
 * Registers WordOpenFileState as a single IWordOpenFileState, so every consumer shares one list of
 * open documents.
 */
using Autofac;
using OfficeAddin.AppModules;

namespace OfficeAddin.AutofacModules
{
    public class WordOpenFileStateModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<WordOpenFileState>()
                .As<IWordOpenFileState>()
                .SingleInstance();
        }
    }
}
