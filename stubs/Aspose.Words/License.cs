// A stand-in for Aspose.Words' License (Aspose.Words is a paid library, not to be used), with only the members this project calls.
using System;

namespace Aspose.Words
{
    /// <summary>
    /// Refuses every licence: there is no key and no key check.
    /// </summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException(string.Format(
                "The licence '{0}' cannot be applied: this Aspose.Words stand-in accepts no licence.", licenseName));
        }
    }
}
