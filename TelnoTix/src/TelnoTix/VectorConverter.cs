/*
 * Defines two PageElement subclasses for rectangle corners; each constructor sets its Type and the
 * ClassName string that PageElementConverter matches when reading JSON.
 */
using System;
using UnityEngine;

namespace TelnoTix
{
    public class RectTopLeft : PageElement
    {
        public string RectBottomRightID;

        public RectTopLeft()
        {
            Type = PageElementType.RectTopLeft;
            ClassName = "TelnoTix.RectTopLeft";
        }
    }

    public class RectBottomRigth : PageElement
    {
        public RectBottomRigth()
        {
            Type = PageElementType.RectBottomRigth;
            ClassName = "TelnoTix.RectBottomRigth";
        }
    }

}
