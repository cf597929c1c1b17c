/*
 * Keeps a copy of one physics object's position and rotation for a sprite to read. A constructor
 * stores either a body or a geom, and Synchronize copies the current values from the body when one
 * is set, otherwise from the geom. Both constructors call Synchronize once, so Position and
 * Rotation are valid straight away. After that they change only when Synchronize is called again.
 */
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;


namespace PhysicsDemolition
{
    public class ObjectLinker
    {
        #region Fields

        // The two reasons to keep a reference to a body are that either the object is not static,
        // or that it is a compound body.  Since static compound bodies may exist, it is necessary
        // to check both.  If fields for both body and geom are left as null, it indicates that the
        // object is either just a geom attached to a body, or that it is static and therefore 
        // should not need constant updates.
        private Body _body;
        // The geom is needed if the object represents a geom with a custom position.
        private Geom _geom;

        // Used to update the sprite's vector information in the Synchronize() method.
        private Vector2 _position;
        /// <summary>
        /// Vector2 and float are value types, so these are copies, not references; they go stale
        /// until Synchronize runs again.
        /// </summary>
        private float _rotation;

        #endregion

        #region Properties

        public Vector2 Position
        {
            get { return _position; }
        }

        public float Rotation
        {
            get { return _rotation; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The default constructor should be used when an object's body is to be set.
        /// Even if the object is unitary, the body field will be initialized, thus,
        /// using this constructor is equal to using the geom one for unitary bodies.
        /// </summary>
        /// <param name="body">
        /// The body to represent and control the sprite's vector information.
        /// </param>
        public ObjectLinker(Body body)
        {
            // Locate the body of the object for future updates.
            _body = body;
            // Exactly one of _body and _geom is set, and Synchronize chooses its source by checking
            // _body for null.
            _geom = null;

            Synchronize();
        }

        /// <summary>
        /// The second constructor should be used when the object's geom is to be set.
        /// Only use this constructor when it is certain that the target body is unitary.
        /// </summary>
        /// <param name="geom">
        /// The geometry of the sprite to be used to update the vector information.
        /// </param>
        public ObjectLinker(Geom geom)
        {
            // Locate the geometry of the object for future updates.
            
            _body = null;
            // With a null geom passed here, both fields are null and the Synchronize call below
            // throws NullReferenceException.
            _geom = geom;

            Synchronize();

        }

        #endregion

        #region Public methods

        /// <summary>
        /// Updates the references to the vectors to position and rotation.
        /// </summary>
        public void Synchronize()
        {
            // The body takes priority; the geom is read only when no body was given.
            if (_body != null)
            {
                _position = _body.Position;
                _rotation = _body.Rotation;
            }
            else
            {
                // Reads the geom's own position and rotation, not its body's.
                _position = _geom.Position;
                _rotation = _geom.Rotation;
            }
        }

        #endregion
    }
}
