/*
 * Declares a string Id that collectable objects expose for reading and writing.
 */
namespace TalraNia
{
  public interface ICollectable
  {
    string Id { get; set; }
  }
}
