// Stand-in for the Alvotor.Utilities.Internationalization library: the interface of every translatable window.
using System.Collections.Generic;

namespace Alvotor.Utilities.Internationalization
{
    /// <summary>A window (or class) whose texts can be translated.</summary>
    public interface IInternationalizable
    {
        /// <summary>The text of the selected language for the key (the key itself when it has none).</summary>
        string L(string key);

        /// <summary>Every key the class translates: the texts of its markup plus those its code passes to L().</summary>
        List<string> InternationalizationKeys();
    }
}
