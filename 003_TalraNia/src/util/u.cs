namespace TalraNia.util
{
    /// <summary>
    /// The JSON shape of a ResourceCollection: its resources under the key that SetJson reads.
    /// </summary>
    public class u<T>
    {
        public T resources { get; private set; }

        public u(T resources)
        {
            this.resources = resources;
        }
    }
}
