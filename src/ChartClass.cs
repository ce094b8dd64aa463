/// <summary>
/// Declares DAL, ChartInterface and ChartClass with its nested ChartInfo, all without members.
/// </summary>
public class DAL { }

public interface ChartInterface { }

public class ChartClass
{
    public class ChartInfo { }
}
