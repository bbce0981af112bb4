using System.Linq;

namespace MysticMayhem.ObjectDataStorage
{
    /// <summary>
    /// The Mission Data class is the class that holds all of the data for a mission as defined by the mysticmayhem.misions.properties file.
    /// it is supposed to read the file and set the values based on the ones in the file the, but that is not the case. he data is stored in the 
    /// language files and matched to Missions_XtoYofZ
    /// where X == the Bracket of the file (0-4) and Y is the mission number from 1 - 10 and Z is the Total number of missions being used. 
    /// </summary>
    public class MissionData
    { 
        /// <summary>
        /// The backing field lets the property change without altering the fields that are stored.
        /// </summary>
        private bool _IsViewed;
        
        /// <summary>
        /// gets or sets the Mission Unique id.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// gets or sets the Display position the mission 0 is the default and free and will unlock the next one in sequence(unless another condition is true such
        /// as a team is completed as well.) only string trigger that isn't a automatic one based on other missions.
        /// </summary>
        public int DisplayPosition { get; set; }
        /// <summary>
        /// gets or sets if the Mission has been viewed aka has the players started on it yet.
        /// </summary>
        public bool IsViewed {
            get
            { return _IsViewed; }
            set
            { 
                _IsViewed = value;
            }
        }
        /// <summary>
        /// gets or sets the text that is displayed to the user describes the objective of the mission(s)
        /// </summary>
        public string[] DisplayText { get; set; }
        /// <summary>
        /// this is just the default constructor as defined by C#
        /// </summary>
        public MissionData()
        {

        }
    }
}
