using Microsoft.Xna.Framework.Storage;
using System;
using System.IO;
using System.Xml.Serialization;

namespace rock_a_block
{
    /// <summary>
    /// A custom Saveable object that can be written to disk in an XML format.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        // The variables are public so they can be easily serialized. Fields
        // would work just as well as properties. The only requirement is that
        // we are able to read and write to the variable and that it is
        // public.

        public float Radius=200;
        /// <summary>
        /// XmlSerializer creates the object with the default constructor and then fills only the
        /// elements found in the file. Fields missing from an older file keep these initial values.
        /// </summary>
        public float distBetweenBlocks=8.195f;

        public float cameraOffsetX = -128;
        public float cameraOffsetY = 128;

        public bool steps; 
        public bool spiral;
        public bool hillsChangeYourSpeed = true;

        public bool stallOnError = true;

        public float hillScale = .9f;

        public bool twoPlayer;

        public int AIPaceMakerSpeed = 28;

        public float OnecameraDistance=100;
        public float OnecameraYaw=-20;
        public float OnecameraTilt=30;

        public float TwocameraDistance=100;
        public float TwocameraYaw;
        public float TwocameraTilt;
        /// <summary>
        /// Names and times are parallel arrays of 100 entries, so index i of one pairs with index i
        /// of the other.
        /// </summary>
        public string[] names=new string[100];
        public int[] times=new int[100];
        public bool championship;
        public int champGroup;
        public int champRound;
        public float playerScale = 1;
        public float playerScaleBounce = 1;

        public int currentmap = 8;
        public float bounceWidenScale =1;
        public float bounceVerticalCompressScale = 1;
        public float bouncePhaseStart= .5f;

        public float musicVolume= .5f;
        public float crowdVolume= .2f;
        public float sfxVolume= .5f;



        /// <summary>
        /// The file is written to the working directory, and FileMode.Create truncates any existing
        /// setup.xml. Any failure is swallowed, so the caller never learns the save did not happen.
        /// </summary>
        public void DoSave()
        {
            try
            {
                // Open the file, creating it if necessary
                FileStream stream = File.Open("setup.xml", FileMode.Create);

                // Convert the object to XML data and put it in the stream
                XmlSerializer serializer = new XmlSerializer(typeof(SaveData));
                serializer.Serialize(stream, this);

                // Close the file
                stream.Close();
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Any failure, such as a missing file or malformed XML, returns a fresh default object. A
        /// damaged file therefore silently resets every setting and score.
        /// </summary>
        public static SaveData DoLoad()
        {
            FileStream stream = null;
            try
            {
                // Open the file
                stream = File.Open("setup.xml", FileMode.Open);

                // Read the data from the file
                XmlSerializer serializer = new XmlSerializer(typeof(SaveData));
                SaveData data = (SaveData)serializer.Deserialize(stream);

                // Close the file
                stream.Close();

                return data;
            }
            catch
            {
                if (stream != null) stream.Close();
                return new SaveData();
            }
        }
    }
}
