/*
 * Describes the User environment plugin: a constant Guid and name and six get-only variable
 * descriptors created in the constructor from a Guid, an am_-prefixed name and a label. The first
 * two reuse the shared enable and execute Guids and names found in every plugin class here.
 */
using AM.Data.WellKnown.Interfaces;
using System;

namespace AM.Data.WellKnown.Entities.Plugin
{
    public class UserEnvironment : WellKnownEntity
    {
        public override Guid Id { get; }
        public override string Name { get; }
        public IWellKnownVariable EnableUserEnvironmentVariable { get; }
        public IWellKnownVariable ExecuteUemActionsVariable { get; }
        /// <summary>
        /// Its name am_col_admin_exec and its label word things differently, so look it up by Guid
        /// or name rather than by reading the label.
        /// </summary>
        public IWellKnownVariable DisableUemForAdminsVariable { get; }
        public IWellKnownVariable ExecuteUemActionsAfterExplorerStartedVariable { get; }
        public IWellKnownVariable ExecuteUemActionsForEveryoneVariable { get; }
        public IWellKnownVariable EnableAmSplashScreenVariable { get; }

        public UserEnvironment() : base()
        {
            // Name is User environment with a lowercase e, unlike System Configuration;
            // comparisons on Name must use this exact text.
            Id = Guid.Parse("f9dcdc52-4638-4939-870c-52f40e733d59");
            Name = "User environment";
            EnableUserEnvironmentVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000001"),
                "am_col_plugin_enabled",
                "Enable user environment"
            );
            ExecuteUemActionsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000002"),
                "am_pkg_plugin_enabled",
                "Execute UEM actions"
            );
            DisableUemForAdminsVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000015"),
                "am_col_admin_exec",
                "Disable UEM for Admins"
            );
            ExecuteUemActionsAfterExplorerStartedVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000016"),
                "am_pkg_async",
                "Execute UEM actions after explorer started"
            );
            ExecuteUemActionsForEveryoneVariable = new Variable(
                Guid.Parse("00000000-0000-0000-0000-000000000066"),
                "am_pkg_uem_everyone",
                "Execute UEM actions for everyone"
            );
            // Unlike its neighbours, the name am_splash_screen_enabled has no col, pkg, rds, xa or
            // view part after the am_ prefix.
            EnableAmSplashScreenVariable = new Variable(
                Guid.Parse("de5b0454-ca77-4a53-833a-e7bab31faf86"),
                "am_splash_screen_enabled",
                "Enable AM splash screen"
            );
        }
    }
}
