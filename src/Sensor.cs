/*
 * Stores seven integer sensor readings (two obstacle, two line, three light), each exposed through
 * a property that reads and writes its own private field unchanged.
 */
using System.Windows.Forms;

namespace CYVOLOR
{
    public class Sensor
    {
        /// <summary>
        /// Nothing here limits the range of any value.
        /// </summary>
        private int OL;
        private int OR;
        private int LR;
        private int LL;
        private int LTL;
        private int LTC;
        private int LTR;

        public int ObsLeft { get { return OL; } set { OL = value; } } 

	    public int ObsRight { get { return OR; } set { OR = value; } } 

	    public int LineRight { get { return LR; } set { LR = value; } } 
	   
	    public int LineLeft { get { return LL; } set { LL = value; } } 

	    public int LightLeft { get { return LTL; } set { LTL = value; } } 

	    public int LightCenter { get { return LTC; } set { LTC = value; } } 

	    public int LightRight { get { return LTR; } set { LTR = value; } } 
    }

}
