namespace DomainLayer.MetaControl.DataTypes
{
    /// <summary>
    /// A record that is shown to the user.
    /// </summary>
    public interface IPresentable
    {
    }
}
