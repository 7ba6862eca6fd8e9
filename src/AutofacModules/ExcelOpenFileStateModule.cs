/*
 * Registers ExcelOpenFileState as a single IExcelOpenFileState, so every consumer shares one list
 * of open workbooks.
 */
using Autofac;
using OfficeAddin.AppModules;

namespace OfficeAddin.AutofacModules
{
    public class ExcelOpenFileStateModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<ExcelOpenFileState>()
                .As<IExcelOpenFileState>()
                .SingleInstance();
        }
    }
}
