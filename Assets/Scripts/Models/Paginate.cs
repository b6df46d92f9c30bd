/*
 * Holds paging counts, each read from the JSON key named in its attribute, such as per_page for
 * perPage. All six start at 0, so a new instance describes an empty result with no pages.
 */
using UnityEngine;

using System;
using System.Linq;
using JalsaLio;

[System.Serializable]
public class Paginate {
    [JSONableField("total")]
    public int total;
    [JSONableField("per_page")]
    public int perPage;
    [JSONableField("current_page")]
    public int currentPage;
    [JSONableField("last_page")]
    public int lastPage;
    [JSONableField("from")]
    public int from;
    [JSONableField("to")]
    public int to;

    public Paginate()
    {
        this.total = 0;
        this.perPage = 0;
        this.currentPage = 0;
        this.lastPage = 0;
        this.from = 0;
        this.to = 0;
    }
}
