//*************************************************************************
// WARNING! 
// DO NOT ADD ANY CONTENT (IE CLASSES) TO THIS FILE ("NamespaceMainDoc.cs").
//*************************************************************************
namespace AM.Utilities
{
    /// ----------------------------------------------------------------------------- 
    /// <summary>
    /// This class provides single point of access for all configuration constant categories (e.g. Defaults, Thresholds, etc.)
    /// </summary>
    /// <remarks>
    /// Categories are used to group large numbers of constants in a logical and readable way.
    /// Usage example:
    /// string exchangePort = CSMConfig.Defaults.AM.ExchangePort;
    /// </remarks>
    /// -----------------------------------------------------------------------------
    public partial class CSMConfig
    {        
    }
}
