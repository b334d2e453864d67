/* jalnera Navigation: the tree of a web part, built with jstree from the tree service's JNodes */
(function ($) {
    if (!$) return;

    var trees = {};

    function service(wpid, call) {
        return trees[wpid].init.WebUrl + '/_vti_bin/jalneraNav/TreeViewService.svc/' + call;
    }

    // The service's nodes as jstree nodes; a node's path is its id and the path of its parent
    function convert(nodes, parentPath) {
        return $.map(nodes || [], function (n) {
            var path = parentPath ? n.A + '.' + parentPath : n.A;
            return {
                id: 'jn' + path.replace(/[^A-Za-z0-9]/g, '_'),
                text: n.B,
                icon: n.D ? (n.D.indexOf('/') === -1 ? '/_layouts/15/images/' + n.D : n.D) : false,
                a_attr: { href: n.C || '#', title: n.I || '' },
                state: { opened: n.E === 2, selected: n.F === 1 },
                children: n.E === 2 ? convert(n.H, path) : n.E === 1,
                data: { path: path, id: n.A }
            };
        });
    }

    // In the embedding frame (ajaxload.ashx?cmd=frame) the page posts its size to the embedding page's listener
    function postSize() {
        if (window.frameid && window.parent !== window)
            window.parent.postMessage(window.frameid + ';' + document.documentElement.offsetHeight + ';' + document.documentElement.scrollWidth, '*');
    }

    function build(wpid) {
        var t = trees[wpid], el = $('#TV' + wpid);
        if (el.jstree(true)) el.jstree('destroy');
        $('#TVLoading' + wpid).show();
        el.jstree({
            // users whose level AllowSort allows drag a node to another place among its siblings
            plugins: t.init.AllowSort ? ['dnd'] : [],
            core: {
                multiple: true,
                check_callback: function (op, node, parent) { return op === 'move_node' && parent.id === node.parent; },
                data: function (node, done) {
                    var path = node.id === '#' ? '' : node.data.path;
                    $.ajax({
                        url: service(wpid, 'JNodes'), dataType: 'json', cache: false,
                        data: { id: wpid, node: path || '0', cururl: window.location.href, filterselect: t.filter, startindex: 0, maxitems: -1, config: '' }
                    }).done(function (nodes) { done.call(this, convert(nodes, path)); });
                }
            }
        }).on('loaded.jstree', function () {
            $('#TVLoading' + wpid).hide();
            postSize();
        }).on('after_open.jstree after_close.jstree', postSize
        ).on('move_node.jstree', function (e, d) {
            $.ajax({
                url: service(wpid, 'Sort'), cache: false,
                data: { id: wpid, node: d.parent === '#' ? '0' : d.instance.get_node(d.parent).data.path, sortnode: d.node.data.id + '.' + d.position, filterselect: t.filter, config: '' }
            });
        }).on('close_node.jstree', function (e, d) {
            $.ajax({ url: service(wpid, 'CloseNode'), cache: false, data: { id: wpid, node: d.node.data.id, config: '' } });
        }).on('activate_node.jstree', function (e, d) {
            if (t.filter) {
                $.ajax({ url: service(wpid, 'Filter'), cache: false, data: { id: wpid, node: d.node.data.id, state: d.instance.is_selected(d.node), config: '' } });
            } else if (d.node.a_attr.href && d.node.a_attr.href !== '#') {
                if (t.init.config.OpenWindow === 2) window.open(d.node.a_attr.href, t.init.config.OpenWindowName || '_blank');
                else window.location.href = d.node.a_attr.href;
            }
        });
    }

    $.jalnera2 = $.jalnera2 || {};
    $.jalnera2.Navigation = {
        TVCreate: function (wpid) {
            trees[wpid] = { init: $.parseJSON($('#TV' + wpid).attr('data-init')), filter: false };
            build(wpid);
        },
        Refresh: function (wpid) { build(wpid); },
        RefreshButton: function (wpid, event) { build(wpid); },
        // Filter mode: the tree shows the filtered nodes selected, a click filters or shows a node
        ToggleButton: function (button, wpid, name) {
            trees[wpid].filter = !trees[wpid].filter;
            $(button).toggleClass('jalneraNavTVTBBtn-active', trees[wpid].filter);
        },
        Recreate: function (wpid) { build(wpid); },
        ClearFilter: function (wpid) {
            $.ajax({ url: service(wpid, 'ClearFilter'), cache: false, data: { id: wpid, config: '' } }).always(function () { build(wpid); });
        },
        ClearSort: function (wpid) {
            $.ajax({ url: service(wpid, 'ClearSort'), cache: false, data: { id: wpid, config: '' } }).always(function () { build(wpid); });
        },
        OpenSettingsDialog: function (url) {
            $('<div class="jalneraNavSettingsDialog"><iframe src="' + url + '" frameborder="0"></iframe></div>').dialog({
                modal: true, width: 720, height: 560,
                close: function () { $(this).dialog('destroy').remove(); }
            });
        }
    };
})(window.jQuery);

// Called in the settings page after Save: closes its dialog and rebuilds the tree of the page below
function TreeViewSettingsOk_Click(wpid) {
    var $p = window.parent !== window && window.parent.jQuery;
    if (!$p || !$p.jalnera2) return;
    $p('.jalneraNavSettingsDialog').dialog('close');
    $p.jalnera2.Navigation.Refresh(wpid);
}
