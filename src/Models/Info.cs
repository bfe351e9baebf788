/*
 * Model class in evmefen.Models that declares no members.
 */
namespace evmefen.Models
{
    class Info
    {
    }
}
