/*
 * Subclasses the TeeChart chart so that an ArgumentException or OverflowException thrown while
 * painting abandons that paint instead of propagating.
 */
using Steema.TeeChart;
using System;
using System.Windows.Forms;

namespace CircuitTools
{
    public class TTChart : TChart
    {
        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                base.OnPaint(pe);
            }
            catch (ArgumentException) { return; }
            catch (OverflowException) { return; }
        }
    }

}
