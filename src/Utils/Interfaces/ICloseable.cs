/*
 * Lets an implementer signal through RequestClose that it wants closing.
 */
using System;

namespace HolodeckClient.Utils.Interfaces
{
    public interface ICloseable
    {
        event EventHandler<EventArgs> RequestClose;
    }
}
