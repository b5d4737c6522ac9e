/*
 * Pairs a notification name with an arbitrary payload object for observers.
 */
using System;

public class Notification
{
    public Notification(string __name, System.Object __body)
    {
        name = __name;
        body = __body;
    }

    public String name;
    public System.Object body;
}
