/*
 * Declares an internal contract exposing validation errors, a validity check and a WFMNav
 * instance.
 */
using System;

namespace WFM.WebControls
{
    interface INavExtension
    {
        string ValidationErrors { get; }
        Boolean IsValid();
        WFMNav GetNavBar();

    }
}
