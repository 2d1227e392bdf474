/*
 * Import payload: the contents as XML text and a list of event map ids, created empty and never
 * replaced from outside the class.
 */
using System;
using System.Collections.Generic;

namespace BraviDor.Data.Import
{
    public class AmImportInfo
    {
        public string ContentsXml { get; set; }

        public List<Guid> EventMapIds { get; private set; }

        public AmImportInfo()
        {
            this.EventMapIds = new List<Guid>();
        }
    }
}
