/*
 * Declares the event delegates: parameterless notifications, a data request carrying a time, and a
 * Y-axis scale change carrying maximum and minimum.
 */
using System;

namespace Elrevio
{
    /// <summary>
    /// イベント用デリゲート
    /// </summary>
    delegate void MyEventHandler();
    delegate void MyDataRequestEventHandler(DateTime nowTime);
    public delegate void MyEventHandlerScaleChange(double scaleMax, double scaleMin);
}
