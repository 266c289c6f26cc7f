using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class ConnectionSettingsSectionManager
    {
        public static ConnectionSettingsCategoryEntity[] ConnectionSettingsCategories =>
            Enum.GetValues<SettingsSection>()
                .Select(section => new ConnectionSettingsCategoryEntity(section, section == SettingsSection.Advanced, section != SettingsSection.General))
                .ToArray();
    }
}
