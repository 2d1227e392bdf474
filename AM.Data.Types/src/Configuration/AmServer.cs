using System;

namespace BraviDor.Data.Configuration
{
    public class AmServer
    {
        /// <summary>
        /// Each instance gets a new random id unless one is assigned.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public AmServer()
        {
        }

        public AmServer(string fqdn)
        {
            Address = fqdn;
            this.Address = this.Url;
        }

        public string Address { get; set; }

        public string Url
        {
            get
            {
                if (Uri != null)
                {
                    return Uri.ToString().TrimEnd('/');
                }

                return string.Empty;
            }
        }

        public Uri Uri
        {
            get
            {
                Uri result = null;
                if (!string.IsNullOrEmpty(Address))
                {
                    result = Address.StartsWith("http://") || Address.StartsWith("https://")
                        ? new Uri(Address)
                        : new Uri("http://" + Address);
                }

                return result;
            }
        }
    }
}
