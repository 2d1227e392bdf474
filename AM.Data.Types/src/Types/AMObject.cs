/*
 * Immutable id and name pair: both are set only by the constructor, and default(AMObject) has
 * Guid.Empty and a null name.
 */
using System;

namespace BraviDor.Data.Types
{
    public struct AMObject : IAMObject
    {
        private Guid _id;
        private string _name;

        public Guid Id
        {
            get
            {
                return _id;
            }

            private set { _id = value; }
        }

        public string Name
        {
            get { return _name; }

            private set
            {
                _name = value;
            }
        }

        public AMObject(Guid id, string name)
        {
            _id = id;
            _name = name;
        }
    }
}
