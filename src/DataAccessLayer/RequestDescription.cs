/*
 * One request: its destination, whether to force a local or remote source or neither, and an asset
 * name, which ToString leaves out.
 */
namespace DataAccessLayer
{
public struct RequestDescription
    {

        public string Destination;

        public ForceDirective Force;

        public string AssetName;

        public enum ForceDirective
        {
            None,
            Local,
            Remote
        }

        public override string ToString()
        {
            return string.Format("Destination: {0}\n" + "Force: {1}", Destination, Force.ToString());
        }

    }
}
