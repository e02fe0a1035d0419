using System;

namespace ELTATIX.WebControls
{
    interface INavExtension
    {
        string ValidationErrors { get; }
        Boolean IsValid();
        ELTATIXNav GetNavBar();

    }
}
