/*
 * Immutable record tying a user name to a package and plugin, with equality compared by value.
 */
using System;

namespace AM.AppStore.Models;

public record PackagePluginInfo(
    Guid PackageId,
    Guid PluginId,
    string UserName);
