/*
 * Lists data-source types and registers new ones by forwarding to the static data-source type
 * manager, so registrations made through any instance all go to the same manager.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;

    public class DataSourceTypeService : IDataSourceTypeService
    {
        public BaseConnectionDataSource[] DataSourceTypes => DataSourceTypeManager.DataSourceTypes;

        public string ServiceName => nameof(DataSourceTypeService);

        public void RegisterDataSource(BaseConnectionDataSource dataSource)
        {
            DataSourceTypeManager.RegisterDataSource(dataSource);
        }
    }
}
