// The bridge that lets pages call the app. Each call becomes a navigation to
// "mimetra-rch-cgp:level.member?args"; the app cancels it, runs the member and answers through
// Mimetra.complete, which settles the promise the call returned.
(function () {
    if (window.Mimetra && window.Mimetra.complete) {
        return;
    }
    var pending = {};
    var next = 0;

    function call(method, args) {
        return new Promise(function (resolve, reject) {
            var id = 'call' + (++next);
            pending[id] = { resolve: resolve, reject: reject };
            var query = 'callback=' + id;
            for (var key in args) {
                if (args[key] !== undefined && args[key] !== null) {
                    query += '&' + encodeURIComponent(key) + '=' + encodeURIComponent(args[key]);
                }
            }
            window.location.href = 'mimetra-rch-cgp:' + method + '?' + query;
        });
    }

    function member(method, names) {
        return function () {
            var args = {};
            for (var i = 0; i < names.length; i++) {
                args[names[i]] = arguments[i];
            }
            return call(method, args);
        };
    }

    window.Mimetra = {
        complete: function (id, result, error) {
            var caller = pending[id];
            if (!caller) {
                return;
            }
            delete pending[id];
            if (error) {
                var e = new Error(error.message);
                e.code = error.code;
                caller.reject(e);
            } else {
                caller.resolve(result);
            }
        },
        refresh: member('refresh', []),
        getErrorMessage: member('getErrorMessage', ['code']),
        instructionComplete: member('instructionComplete', ['uuid', 'error']),
        navto: member('navto', ['uuid']),
        signIn: member('signIn', []),
        signOut: member('signOut', []),
        navigation: {
            navTo: function (tile) {
                return call('navigation.navTo', typeof tile === 'number' ? { tileID: tile } : { tileUUID: tile });
            },
            navToUrl: member('navigation.navTo', ['url']),
            navToModal: function (tile) {
                return call('navigation.navToModal', typeof tile === 'number' ? { tileID: tile } : { tileUUID: tile });
            },
            goBack: member('navigation.goBack', []),
            home: member('navigation.home', []),
            signIn: member('navigation.signIn', [])
        },
        account: {
            signIn: member('account.signIn', ['username', 'password']),
            register: member('account.register', ['username', 'password', 'firstname', 'lastname']),
            signOut: member('account.signOut', []),
            sync: member('account.sync', [])
        },
        comms: {
            isInternetConnected: member('comms.isInternetConnected', [])
        },
        interface: {
            navBar: {
                toggle: member('interface.navBar.toggle', []),
                show: member('interface.navBar.show', []),
                hide: member('interface.navBar.hide', []),
                setColors: member('interface.navBar.setColors', ['backgroundColor', 'textColor']),
                resetColors: member('interface.navBar.resetColors', [])
            },
            refresh: member('interface.refresh', []),
            refreshHome: member('interface.refreshHome', ['doSync']),
            refreshCurrentPage: member('interface.refreshCurrentPage', []),
            refreshOtherPages: member('interface.refreshOtherPages', []),
            isInDarkMode: member('interface.isInDarkMode', []),
            toggleSideMenu: member('interface.toggleSideMenu', []),
            showSideMenu: member('interface.showSideMenu', []),
            hideSideMenu: member('interface.hideSideMenu', []),
            enablePullToRefresh: member('interface.enablePullToRefresh', []),
            disablePullToRefresh: member('interface.disablePullToRefresh', []),
            displayAlert: member('interface.displayAlert', ['title', 'message', 'buttonText']),
            displayPrompt: member('interface.displayPrompt', ['title', 'message', 'buttonTextTrue', 'buttonTextFalse'])
        },
        device: {
            screen: {
                enterFullScreen: member('device.screen.enterFullScreen', []),
                exitFullScreen: member('device.screen.exitFullScreen', []),
                preventSleep: member('device.screen.preventSleep', []),
                allowSleep: member('device.screen.allowSleep', []),
                isFullScreen: member('device.screen.isFullScreen', []),
                isSleepAllowed: member('device.screen.isSleepAllowed', [])
            },
            camera: {
                takePicture: member('device.camera.takePicture', ['compression', 'pixelSize', 'returnType', 'direction']),
                savePicture: member('device.camera.savePicture', ['album', 'compression', 'pixelSize', 'returnType', 'direction']),
                selectPicture: member('device.camera.selectPicture', ['compression', 'pixelSize', 'returnType'])
            },
            location: {
                getLastKnownLocation: member('device.location.getLastKnownLocation', []),
                getCurrentLocation: member('device.location.getCurrentLocation', []),
                tryParseAddress: member('device.location.tryParseAddress', ['address']),
                tryParseAllAddresses: member('device.location.tryParseAllAddresses', ['address']),
                tryGetAddress: member('device.location.tryGetAddress', ['longitude', 'latitude']),
                calculateDistance: member('device.location.calculateDistance', ['startLongitude', 'startLatitude', 'endLongitude', 'endLatitude']),
                openMap: member('device.location.openMap', ['longitude', 'latitude']),
                navigateTo: member('device.location.navigateTo', ['longitude', 'latitude'])
            },
            calendar: {
                addEvent: member('device.calendar.addEvent', ['subject', 'note', 'start', 'end', 'alarmMinutes']),
                getEvent: member('device.calendar.getEvent', ['id']),
                getCalendar: member('device.calendar.getCalendar', []),
                deleteEvent: member('device.calendar.deleteEvent', ['id'])
            },
            alarms: {
                scheduleOneTimeAlarm: member('device.alarms.scheduleOneTimeAlarm', ['title', 'body', 'time']),
                scheduleRecurringAlarm: member('device.alarms.scheduleRecurringAlarm', ['title', 'body', 'time', 'interval', 'endTime']),
                cancelAlarm: member('device.alarms.cancelAlarm', ['id']),
                cancelAll: member('device.alarms.cancelAll', [])
            },
            audio: {
                load: member('device.audio.load', ['url']),
                play: member('device.audio.play', ['id']),
                pause: member('device.audio.pause', ['id']),
                stop: member('device.audio.stop', ['id']),
                dispose: member('device.audio.dispose', ['id'])
            },
            metadata: member('device.metadata', [])
        },
        storage: {
            saveFile: member('storage.saveFile', ['fileName', 'contents', 'overwrite']),
            downloadFile: member('storage.downloadFile', ['fileName', 'url', 'overwrite']),
            readFile: member('storage.readFile', ['fileName']),
            readFileBase64: member('storage.readFileBase64', ['fileName']),
            deleteFile: member('storage.deleteFile', ['fileName']),
            readResource: member('storage.readResource', ['resourceUUID']),
            saveNotes: member('storage.saveNotes', ['notes']),
            getNotes: member('storage.getNotes', [])
        },
        utility: {
            openListing: member('utility.openListing', ['appId']),
            requestReview: member('utility.requestReview', []),
            openAppSettings: member('utility.openAppSettings', [])
        },
        log: {
            error: member('log.error', ['message']),
            debug: member('log.debug', ['message']),
            information: member('log.information', ['message'])
        },
        analytics: {
            trackEvent: member('analytics.trackEvent', ['category'])
        }
    };

    // Instruction tiles without a script of their own carry their instruction as their address.
    window.invokeAppInstruction = function (event, url) {
        window.location.href = url;
    };
})();
