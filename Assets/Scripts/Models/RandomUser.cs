/*
 * Holds a page of users as UserModel and ASUserObject lists plus Paginate data; the constructor
 * nulls only listUserModel and paginate.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomUser {
    public List<UserModel> listUserModel;
    public List<ASUserObject> listUserObject;
    public Paginate paginate;

    public RandomUser()
    {
        this.listUserModel = null;
        this.paginate = null;
    }

}
