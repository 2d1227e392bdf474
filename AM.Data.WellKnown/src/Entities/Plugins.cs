/*
 * Groups eleven plugin objects as public fields and also exposes them as an enumerable sequence of
 * WellKnownEntity. The field initializers run before the constructor body, so the list built there
 * captures the already-created objects in a fixed order.
 */
using System.Collections;
using System.Collections.Generic;
using AM.Data.WellKnown.Entities.Plugin;
using AM.Data.WellKnown.Interfaces;

namespace AM.Data.WellKnown.Entities
{
    public class Plugins : IEnumerable<WellKnownEntity>
    {
        public ActiveDirectory ActiveDirectory = new ActiveDirectory();
        public GeneralSettings GeneralSettings = new GeneralSettings();
        public Deployment Deployment = new Deployment();
        public Imaging Imaging = new Imaging();
        public Maintenance Maintenance = new Maintenance();
        public SccmConnector SccmConnector = new SccmConnector();
        public SystemConfiguration SystemConfiguration = new SystemConfiguration();
        public Hypervisor Hypervisor = new Hypervisor();
        public Security Security = new Security();
        public Shortcuts Shortcuts = new Shortcuts();
        public UserEnvironment UserEnvironment = new UserEnvironment();

        /// <summary>
        /// Holds references taken at construction. Reassigning one of the public fields later does
        /// not update this list, so enumeration keeps yielding the original object.
        /// </summary>
        private readonly List<WellKnownEntity> _allPlugins;

        public Plugins()
        {
            _allPlugins = new List<WellKnownEntity>
            {
                ActiveDirectory, GeneralSettings, Deployment, Imaging, Maintenance, SccmConnector, SystemConfiguration, Hypervisor, Security, Shortcuts, UserEnvironment
            };
        }

        public IEnumerator<WellKnownEntity> GetEnumerator()
        {
            return _allPlugins.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
