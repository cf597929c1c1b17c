/*
 * Reads a level from XML into layers of items and drops layers and items whose names mark them as
 * comments. It then lets each remaining item restore its links to other items by name and load its
 * content. The whole level is deserialized before any association is restored, because lookups
 * through getItemByName search every layer. Name lookups, drawing by layer and typed
 * custom-property reads serve the rest of the game once loading is done.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;

namespace PhysicsDemolition
{
    //A collection of all of the Layers that make up the level
    //It is also used by the level editor to process the level XML file
    public class Level
    {
        /// <summary>
        /// Serialized as XML attributes on the level element rather than as child elements.
        /// </summary>
        [XmlAttributeAttribute()]
        public string Name;
        [XmlAttributeAttribute()]
        public bool Visible;

        //All of the layers that make up the current level
        public List<Layer> Layers;

        //User-defined properties, such as the gravity vector
        public SerializableDictionary CustomProperties;

        //Initalizes all the structures for the level
        public Level()
        {
            //For the level editor display we'll default to true
            Visible = true;

            //Initalize the list for layers
            Layers = new List<Layer>();

            //Initalize the list for properties
            CustomProperties = new SerializableDictionary();
        }

        /// <summary>
        /// Load the XML part of a level
        /// Minimal data structures are loaded. Additional load function used later for actors.
        /// Note that ContentManager is used to load the Items
        /// </summary>
        public static Level FromFile(string filename, ContentManager cm)
        {
            // The file is opened read-only and closed once the serializer has built the whole
            // object graph, or when it throws.
            using FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read);
            XmlSerializer xs = new XmlSerializer(typeof(Level));
            Level level = (Level)xs.Deserialize(fs);
            fs.Close();

            //Do not include comments in the level.
            //Note that if we wanted to apply comments to the level, they can be extracted as items
            //and used to add comments to the level editor (at some point in the future).
            level.Layers.RemoveAll(BeginsWithComment);

            // Comment layers are already gone at this point, so only the kept layers have their
            // items filtered and loaded.
            foreach (Layer layer in level.Layers)
            {
                //Remove items on each layer that should not be displayed on the screen.
                layer.Items.RemoveAll(Item.BeginsWithComment);

                //Set up the associations (e.g. joints between actors) and load the textures.
                foreach (Item item in layer.Items)
                {
                    // Runs after the whole level exists, so an item may link to one on any layer,
                    // including layers this loop has not reached yet.
                    item.CustomProperties.RestoreItemAssociations(level);
                    item.load(cm);
                }
            }
            return level;
        }
        /// <summary>
        /// Matches names longer than seven characters whose first seven read "comment" in any case:
        /// "CommentNotes" returns true, while "comment" alone or "Notes" returns false.
        /// </summary>
        public static bool BeginsWithComment(Layer layer)
        {
            string name = layer.Name;
            if (name.Length > 7 && name.Substring(0,7).ToLower() == "comment")
            { return true; }
            return false;
        }
        /// <summary>
        /// Inverse test for a "draw" prefix that also needs more than four characters: "DrawSky"
        /// returns false, while "draw" alone and "Sky" return true.
        /// </summary>
        public static bool DoesNotBeginWithDraw(Layer layer)
        {
            string name = layer.Name;
            if (name.Length > 4 && name.Substring(0, 4).ToLower() == "draw")
            { return false; }
            return true;
        }
        //Find an item by its name (used for cross-layer association such as the PhysicsJoint)
        public Item getItemByName(string name)
        {
            // Layers are searched in list order and items in order within each layer, so with
            // duplicate names the first match wins. Null means no item has the name.
            foreach (Layer layer in Layers)
            {
                foreach (Item lItem in layer.Items)
                {
                    if (lItem.Name == name)
                    { return lItem; }
                }
            }
            return null;
        }
        //Find a layer by its name
        public Layer GetLayerByName(string name)
        {
            // Exact, case-sensitive match that returns the first layer with the name, or null.
            foreach (Layer lLayer in Layers)
            {
                if (lLayer.Name == name)
                { return lLayer; }
            }
            return null;
        }

        public void draw(SpriteBatch sb)
        {
            // Layers are drawn in list order through the same SpriteBatch.
            foreach (Layer layer in Layers)
            {
                layer.draw(sb);
            }
        }
        /// <summary>
        /// Each overload writes the ref argument only when the key exists and its stored type is
        /// exactly the requested one. Otherwise the argument keeps its value and false is returned,
        /// so a caller can preset a default, such as a gravity vector, before the call.
        /// </summary>
        public bool GetCustomProperty(string propertyName, ref Vector2 vect)
        {
            if (CustomProperties.ContainsKey(propertyName) && CustomProperties[propertyName].type == typeof(Vector2))
            { 
                vect = (Vector2)(CustomProperties[propertyName].value); 
                return true;
            }
            return false;
        }
        public bool GetCustomProperty(string propertyName, ref bool b)
        {
            if (CustomProperties.ContainsKey(propertyName) && CustomProperties[propertyName].type == typeof(bool))
            {
                b = (bool)(CustomProperties[propertyName].value);
                return true;
            }
            return false;
        }
        public bool GetCustomProperty(string propertyName, ref Color col)
        {
            if (CustomProperties.ContainsKey(propertyName) && CustomProperties[propertyName].type == typeof(Color))
            {
                col = (Color)(CustomProperties[propertyName].value);
                return true;
            }
            return false;
        }
        public bool GetCustomProperty(string propertyName, ref string str)
        {
            if (CustomProperties.ContainsKey(propertyName) && CustomProperties[propertyName].type == typeof(string))
            {
                str = (string)(CustomProperties[propertyName].value);
                return true;
            }
            return false;
        }
    }


}
