/*
 * Checks which app module the add-in's container resolves for each UseCloud value. The container
 * is resolved inside the app domain that Host.Create returns, and the type name is read back
 * through that domain's data.
 */
using System;
using Autofac;
using OfficeAddin.AppModules;
using OfficeHost;
using Xunit;

namespace OfficeAddin.Tests
{
    public class ContainerTests
    {
        [Theory]
        [InlineData("false", nameof(OnPremiseAppModule))]
        [InlineData("true", nameof(OnlineAppModule))]
        public void UseCloudPicksTheAppModule(string useCloud, string expected)
        {
            Host.Create(TestConfig.Write(("UseCloud", useCloud)), out var domain);

            domain.DoCallBack(ResolveAppModule);

            Assert.Equal(expected, domain.GetData("AppModule"));
        }

        /// <summary>
        /// Runs inside the host's domain. A DoCallBack delegate returns nothing, so the resolved
        /// type's name is handed back with SetData.
        /// </summary>
        private static void ResolveAppModule() =>
            AppDomain.CurrentDomain.SetData("AppModule", IoC.LetThereBeIoC().Resolve<IAppModule>().GetType().Name);
    }
}
