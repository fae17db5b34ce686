/*
 * Turns one image into a result image and exposes a RequestMemory event for subscribers.
 */
namespace DocumentCapture
{
    using System;
    using System.Drawing;

    public interface IImageTransform
    {
        Image DoCommand(Image img);

        event EventHandler RequestMemory;
    }
}
