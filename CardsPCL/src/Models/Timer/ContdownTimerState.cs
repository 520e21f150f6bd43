namespace CardsPCL.Models.Timer
{
    /// <summary>Seconds left on a CountdownTimer.</summary>
    public class ContdownTimerState
    {
        public int Seconds { get; set; }
    }
}
