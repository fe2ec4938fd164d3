/*
 * Builds the list of command view models by wrapping each attribute from CommandReflector in a
 * CommandViewModel; it also keeps the CommandsViewModel passed to its constructor.
 */
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using Tool.CenServiceTool.ViewModels;

namespace Tool.CenServiceTool;

public class CommandController
{
    private CommandsViewModel commandsViewModel;
    public CommandController(CommandsViewModel commandsViewModel)
    {
        this.commandsViewModel = commandsViewModel;
    }

    public List<CommandViewModel> FindCommands()
    {
        return
            CommandReflector.GetCommandAttributes()
            .Select(c => new CommandViewModel(c)).ToList();
    }

}
