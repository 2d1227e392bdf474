using System.ComponentModel;

namespace BraviDor.Data
{
    /// <summary>
    ///     Enumeration representing the possible environment types.
    /// </summary>
    public enum EnvironmentType
    {
        /// <summary>
        ///     Development
        /// </summary>
        [Description(@"Development")]
        Development,

        /// <summary>
        ///     Test
        /// </summary>
        [Description(@"Test")]
        Test,

        /// <summary>
        ///     Acceptance
        /// </summary>
        [Description(@"Acceptance")]
        Acceptance,

        /// <summary>
        ///     Production
        /// </summary>
        [Description(@"Production")]
        Production
    }
}
