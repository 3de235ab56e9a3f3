/*
 * Snapshots a GameObject tree into an XML string in serializedData and restores it later. Capture
 * records its Player's values and the pose and velocities of every rigidbody, keyed by GameObject
 * name, then serializes and resets _physicsState. Restore deserializes that string and applies
 * each entry by name. Bodies that share a name share one entry.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

public class StateCapture : MonoBehaviour 
{
    public string serializedData
    {
        get;
        set;
    }

    PlayerState _playerState;
    /// <summary>
    /// Filled only between building and serializing, or after deserializing. serializedData is the
    /// copy that persists.
    /// </summary>
    PhysicsState _physicsState;

    public struct BodyState
    {
        /// <summary>
        /// Position and rotation are local to the parent, while the velocities are those the
        /// rigidbody reports.
        /// </summary>
        public void Capture(Rigidbody body)
        {
            position = body.transform.localPosition;
            velocity = body.velocity;
            rotation = body.transform.localRotation;
            angularVelocity = body.angularVelocity;
        }

        public void Restore(Rigidbody body)
        {
            body.transform.localPosition = position;
            body.transform.localRotation = rotation;
            // Kinematic bodies get only their pose back, and their velocities are left alone.
            if (!body.isKinematic)
            {
                body.velocity = velocity;
                body.angularVelocity = angularVelocity;
            }
        }
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    public struct PhysicsState
    {
        public SerializableDictionary<string, BodyState> states;
        public SerializableDictionary<string, bool> collidersEnabled;
        public PlayerState playerState;
    }

    public struct PlayerState
    {
        public int hitPoints;
        public float runSpeed;
        public float stepping;
        public int stepsTakenThisRound;
    }

    public void Capture(GameObject obj)
    {
        _physicsState.states = new SerializableDictionary<string, BodyState>();
        if (obj.GetComponent<Player>() != null)
        {
            _playerState = obj.GetComponent<Player>().CaptureState();
        }
        if (obj.rigidbody != null)
        {
            if (_physicsState.states.ContainsKey(obj.name))
            {
                DebugUtils.LogError("Key already exists for " + obj.name);
            }
            var bodyState = new BodyState();
            bodyState.Capture(obj.rigidbody);
            _physicsState.states[obj.name] = bodyState;
        }
        // GetComponentsInChildren includes the object itself, so the root body is stored again
        // under its name with the same data.
        foreach (var b in obj.GetComponentsInChildren<Rigidbody>())
        {
            var bodyState = new BodyState();
            bodyState.Capture(b);
            _physicsState.states[b.gameObject.name] = bodyState;
        }

        // Left empty, but present in the saved XML.
        _physicsState.collidersEnabled = new SerializableDictionary<string, bool>();
        _physicsState.playerState = _playerState;

        // Serializing first and then resetting the struct leaves the string as the only holder of
        // the snapshot.
        SerializeToString();
        _physicsState = new PhysicsState();
    }

    public void Restore(GameObject obj)
    {
        // Needs serializedData from an earlier Capture; a null string makes StringReader throw.
        SerializeFromString();
        _playerState = _physicsState.playerState;

        if (obj.GetComponent<Player>() != null)
        {
            obj.GetComponent<Player>().RestoreState(_playerState);
        }

        if (obj.rigidbody != null &&_physicsState.states.ContainsKey(obj.name))
        {
            _physicsState.states[obj.name].Restore(obj.rigidbody);
        }
        foreach (var b in obj.GetComponentsInChildren<Rigidbody>())
        {
            if (_physicsState.states.ContainsKey(b.gameObject.name))
            {
                _physicsState.states[b.gameObject.name].Restore(b);
            } else
            {
                // A body with no entry is logged and keeps its current state.
                DebugUtils.LogError("Missing key for " + b.gameObject.name);
            }

        }

    }

    void SerializeFromString()
    {
        var reader = new StringReader(serializedData);
        // XmlSerializer writes the public fields of PhysicsState, so only those survive a capture
        // and restore.
        var serializer = new XmlSerializer(typeof(PhysicsState));

        _physicsState = (PhysicsState)serializer.Deserialize(reader);
    }

    void SerializeToString()
    {
        var serializer = new XmlSerializer(typeof(PhysicsState));

        var writer = new StringWriter();
        serializer.Serialize(writer, _physicsState);

        serializedData = writer.ToString();
    }

}
