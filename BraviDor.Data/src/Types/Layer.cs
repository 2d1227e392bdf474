/*
 * Layers, user-targeted layers and collections, with the packages and layers they hold in order,
 * and the computers in collections.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Types
{
    public class Layer : IAMObject, IMetadataContainer, IAMVersionObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Metadata Metadata { get; set; } = new Metadata();
        public AMVersion Version { get; set; } = new AMVersion();
        public List<LayerPackage> Packages { get; set; } = new List<LayerPackage>();
    }

    public class LayerPackage
    {
        public LayerPackage()
        {
        }

        public LayerPackage(Package package, int orderNumber)
        {
            Package = package;
            OrderNumber = orderNumber;
        }

        public Package Package { get; set; }
        public int OrderNumber { get; set; }
    }

    public class UserTargetedLayer : IAMObject, IMetadataContainer
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SecurityGroup { get; set; }
        public bool AutoAddPrefix { get; set; }
        public Metadata Metadata { get; set; } = new Metadata();
        public List<Package> Packages { get; set; } = new List<Package>();
    }

    public class Collection : IAMObject, IMetadataContainer, IAMVersionObject
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public Guid EventMapId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string AutoAddRule { get; set; }
        public AMVersion Version { get; set; } = new AMVersion();
        public Metadata Metadata { get; set; } = new Metadata();
        public Collection Parent { get; set; }
        public List<CollectionLayer> Layers { get; set; } = new List<CollectionLayer>();
        public List<CollectionPackage> Packages { get; set; } = new List<CollectionPackage>();
        public List<OverriddenVariable> OverriddenVariables { get; set; } = new List<OverriddenVariable>();
        public List<OverriddenVariable> ObsoleteOverriddenVariables { get; set; } = new List<OverriddenVariable>();
    }

    public class CollectionLayer
    {
        public CollectionLayer()
        {
        }

        public CollectionLayer(Layer layer, int processOrderNumber)
        {
            Layer = layer;
            ProcessOrderNumber = processOrderNumber;
            InstallTarget = new InstallTarget();
        }

        public Layer Layer { get; set; }
        public int ProcessOrderNumber { get; set; }
        public InstallTarget InstallTarget { get; set; }
    }

    public class CollectionPackage
    {
        public CollectionPackage()
        {
        }

        public CollectionPackage(Package package, int orderNumber)
        {
            Package = package;
            OrderNumber = orderNumber;
            InstallTarget = new InstallTarget();
        }

        public Package Package { get; set; }
        public int OrderNumber { get; set; }
        public InstallTarget InstallTarget { get; set; }
    }

    public class Computer : IAMObject
    {
        public Guid Id { get; set; }
        public Guid CollectionId { get; set; }
        public string Name { get; set; }
        public List<OverriddenVariable> OverriddenVariables { get; set; } = new List<OverriddenVariable>();
        public List<OverriddenVariable> ObsoleteOverriddenVariables { get; set; } = new List<OverriddenVariable>();
    }
}
