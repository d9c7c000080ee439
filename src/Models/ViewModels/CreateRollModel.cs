/*
 * An empty model class that has no members yet.
 */
namespace CalviVel.Models.ViewModels
{
    public class CreateRollModel
    {

    }
}
