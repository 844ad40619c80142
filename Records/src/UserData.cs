/*
 * User record holding an id, a password and a list of feature strings.
 */
using System.Collections.Generic;

public class UserData
{
    public string _id = "";
    public string password = "";
    public List<string> featurelist = new List<string>();
}
