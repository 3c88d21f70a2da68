/*
 * Groups checker setup and start-up behind one facade.
 */
namespace ELROVEX.DSL.LSP.Checkers.Abstract;

public interface ICheckerFacade
{
    void Start();
    void ConfigureCheckers();
}
