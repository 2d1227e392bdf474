/*
 * Holds a string value restricted to a set of allowed values, like a single-choice list; the first
 * allowed value is the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraviDor.Data.Exceptions;

namespace BraviDor.Data.Types
{
    [Serializable]
    public class List : IDefaultable, ICloneable
    {
        private List<string> _possibleValues;
        private string _value;

        #region Constructors

        public List()
        {
            _possibleValues = new List<string>();
        }

        public List(IEnumerable<string> possibleValues, string value)
        {
            _possibleValues = possibleValues.ToList();

            // Goes through the Value setter, so the constructor throws when value is not among
            // possibleValues.
            Value = value;
        }

        #endregion

        #region Properties

        public List<string> PossibleValues
        {
            get { return _possibleValues; }
            // Replacing the list does not recheck the current value.
            set { _possibleValues = value; }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // Example: with {"Low", "High"}, "High" is accepted and "Medium" throws
                // InvalidListValueException. Any value throws while the list is empty. Contains
                // compares case-sensitively.
                if (_possibleValues.Count == 0)
                {
                    throw new Exception("Possible values should have at least one value.");
                }

                if (_possibleValues.Contains(value))
                {
                    _value = value;
                }
                else
                {
                    throw new InvalidListValueException("Value should match one of the possible values.");
                }
            }
        }
        #endregion
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_value))
                return _value;
            return string.Empty;
        }

        #region IDefaultable Members

        public void DefaultValue()
        {
            // With no allowed values this does nothing, and IsDefault returns false.
            if (_possibleValues.Any())
            {
                _value = _possibleValues[0];
            }
        }

        public bool IsDefault()
        {
            return (_possibleValues.Any() && _value == _possibleValues[0]);
        }
        #endregion

        #region Implementation of ICloneable

        public object Clone()
        {
            var copy = new List();
            // Writes the private fields directly, bypassing the Value checks, so the copy keeps
            // the value as it is.
            copy._possibleValues.AddRange(_possibleValues.ToArray());
            copy._value = _value;

            return copy;
        }

        #endregion
    }
}
