/// <summary>
/// Screens implement one method, Process, which receives a MenuStack.
/// </summary>
public interface IScreen
{
    void Process(MenuStack stack);
}
