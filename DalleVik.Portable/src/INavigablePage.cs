/*
 * Page abstraction exposing appearing and disappearing events and a settable binding context.
 */
using System;

namespace DalleVik.Portable
{
    public interface INavigablePage
    {
        event EventHandler PageAppearing;
        event EventHandler Disappearing;
        object BindingContext { get; set; }
    }
}
