using System;
using System.Windows.Input;

namespace CircuitTools
{
    /// <summary>
    /// An event args class for moving the graph cursor.
    /// </summary>
    public class MoveGraphCursorEventArgs: EventArgs
    {
        public readonly ChartScrollDirections Direction;
        /// <summary>
        /// ModifierKeys is a flags enum, so this may combine several keys held during the move.
        /// </summary>
        public readonly ModifierKeys Modifiers;
        /// <summary>
        /// Constructor.
        /// </summary> 
        public MoveGraphCursorEventArgs(ChartScrollDirections Direction, ModifierKeys Modifiers)
        {
            this.Direction = Direction;
            this.Modifiers = Modifiers;
        }
    }        
}
