/*
 * Holds one world of the adventure map: its id, camera and zoom bounds, player sprite size, and
 * the nodes it initialises once.
 */
using UnityEngine;

[System.Serializable]
public class AdventureMapWorld : SolvaraMonoBehaviour 
{
	public int WorldId;
    public GameObject Node;

	public float PlayerSpriteSize = 1f;
    public float ZoomMinBounds = 1f;
    public float ZoomMaxBounds = 1f;

    public int CameraXBounds;
	public int CameraYBounds;
	public AdventureMapNode[] Nodes;

	/// <summary>
	/// Makes Initialise run its loop only once, so each node subscribes to clicks a single time.
	/// </summary>
	protected bool _isInitialised = false;

	public virtual void Initialise()
	{
		if(_isInitialised == false)
		{
			_isInitialised = true;			
            for (int i = 0; i < Nodes.Length; i++)
            {
                Nodes[i].Initialise();
            }
		}
	}

    /// <summary>
    /// In the editor, selecting the world reorders the Nodes array by NodeType, then by NodeId.
    /// </summary>
    protected virtual void OnDrawGizmosSelected()
    {
        System.Array.Sort(Nodes, (x, y) => {

            if (x.NodeType != y.NodeType)
            {
                return x.NodeType.CompareTo(y.NodeType);
            }

            return x.NodeId.CompareTo(y.NodeId);
        });
    }
}
