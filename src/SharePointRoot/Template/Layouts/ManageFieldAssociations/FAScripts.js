// Field associations on a list item form: a change of a parent field asks GetListData.aspx
// for the values of its child fields and fills them in.
var FAListId, FAWebUrl, FAParentFields = {};

function EnsureFormParameters(listId, webUrl) {
    FAListId = listId;
    FAWebUrl = webUrl;
}

// Registers the parent of a child field, so that a change of the parent fills the child.
function EnsureSubField(parentField, childField) {
    FAParentFields[parentField] = true;
}

// Fills an Oracle parent's drop-down with its comma-separated values, chooses the selected one
// and fills the parent's child fields from the chosen value.
function FillDropDownFirstTime(field, choices, selected) {
    var fill = function () {
        var select = FAFieldInput(field);
        select.options.length = 0;
        var values = choices ? choices.split(',') : [];
        for (var i = 0; i < values.length; i++)
            select.add(new Option(values[i], values[i], false, values[i] == selected));
        FAFillChildFields(field, select.value);
    };
    if (document.readyState == 'loading')
        document.addEventListener('DOMContentLoaded', fill);
    else
        fill();
}

function FAFieldInput(title) {
    var inputs = document.querySelectorAll('input, select, textarea');
    for (var i = 0; i < inputs.length; i++)
        if (inputs[i].title == title)
            return inputs[i];
    return null;
}

function FAFillChildFields(parentField, id) {
    var request = new XMLHttpRequest();
    request.open('GET', FAWebUrl + '/_layouts/GetListData.aspx?List=' + encodeURIComponent(FAListId) +
        '&PF=' + encodeURIComponent(parentField) + '&ID=' + encodeURIComponent(id));
    request.onload = function () {
        var metas = new DOMParser().parseFromString(request.responseText, 'text/xml').getElementsByTagName('Meta');
        for (var i = 0; i < metas.length; i++) {
            var input = FAFieldInput(metas[i].getAttribute('FieldName'));
            if (input)
                input.value = metas[i].getAttribute('Value');
        }
    };
    request.send();
}

document.addEventListener('change', function (e) {
    if (FAParentFields[e.target.title])
        FAFillChildFields(e.target.title, e.target.value);
});
