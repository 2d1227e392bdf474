/*
 * Value type holding one named dashboard parameter with its value, background color and a file
 * creation time; its members are public fields, not properties, so each copy is independent.
 */
using System;

namespace BraviDor.Data
{
    public struct DashboardComputerParamaterData
    {
        /// <summary>
        ///     Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value;

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name;

        /// <summary>
        ///     Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public int BackgroundColor;

        public DateTime FileCreationTime;
    }
}
