namespace Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations
{
    /// <summary>
    /// The row shapes that table-valued parameters are passed as; ConfigureTvp adds them to a model.
    /// </summary>
    public class TvpRow<T1>
    {
        public T1 Item1 { get; set; }
    }

    public class TvpRow<T1, T2>
    {
        public T1 Item1 { get; set; }

        public T2 Item2 { get; set; }
    }

    public class TvpRow<T1, T2, T3>
    {
        public T1 Item1 { get; set; }

        public T2 Item2 { get; set; }

        public T3 Item3 { get; set; }
    }
}
