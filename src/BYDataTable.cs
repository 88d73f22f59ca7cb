/*
 * Base of the data tables read from JSON files of the form {"records":[...]}; the derived tables
 * add their lookups over the records.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BYDataTable<T>
{
    public List<T> records;
}
