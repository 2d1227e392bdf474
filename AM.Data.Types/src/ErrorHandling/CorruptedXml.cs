/*
 * Pairs a file path with the exception reported for it as corrupted XML.
 */
using System;

namespace BraviDor.Data.ErrorHandling
{
    public class CorruptedXml
    {
        public string Path { get; set; }
        public Exception Exception { get; set; }
    }
}
